/*
 * Holds fixed tables of country and language codes as static string and integer arrays. Every
 * getter builds a new array on each access, so a caller can change or sort the result without
 * affecting later reads. Within one class the arrays line up by index, so a position found in one
 * table selects the matching entry in the others. The two classes do not line up with each other,
 * because their lengths and orders differ.
 */
namespace GlobalIncludes__ObvoNia_UtilityLanguage
{

	public class Countries
	{
		/// <summary>
		/// Returns its argument unchanged, and every table entry passes through it.
		/// </summary>
		static string _T(string x) { return x; }

		/// <summary>
		/// Has 46 entries, index-aligned with Format_2Letter; index 0 is "nem" in both, placed
		/// before the other codes.
		/// </summary>
		public static string[] Format_3Letter {
			get {
				string[] countries = new string[]
				{
					_T ("nem")
					,_T ("deu"), _T ("eng"), _T ("ita"), _T ("fra"), _T ("spa"), _T ("hol"), _T ("ung"), _T ("swi")

						,_T ("aut"), _T ("tch"), _T ("slk"), _T ("rus"), _T ("rum"), _T ("pol"), _T ("dan"), _T ("usa")
						,_T ("svn"), _T ("prt"), _T ("trk"), _T ("bul"), _T ("hrv"), _T ("grc"), _T ("yug"), _T ("mkd")
						,_T ("ltu"), _T ("lva"), _T ("est"), _T ("mda"), _T ("ukr"), _T ("swe"), _T ("fin"), _T ("nor")
					,_T ("bel"), _T ("chn"), _T ("cyp"), _T ("kor"), _T ("jpn"), _T ("bra"), _T ("aus"), _T ("can")
						,_T ("ind"), _T ("mex"), _T ("idn"), _T ("arg"), _T ("chl")
				};
				return countries;
			}
		}

		/// <summary>
		/// Same length and order as Format_3Letter, so index 2 gives "eng" there and "GB" here. Not
		/// every entry is two letters long.
		/// </summary>
		public static string[] Format_2Letter {
			get {
				string[] countries = new string[]
				{
					_T ("nem")
					,_T ("DE"), _T ("GB"), _T ("IT"), _T ("FR"), _T ("ES"), _T ("NL"), _T ("HU"), _T ("CH")

						,_T ("AT"), _T ("CZ"), _T ("SK"), _T ("RU"), _T ("RO"), _T ("PL"), _T ("DK"), _T ("US")
						,_T ("SI"), _T ("PT"), _T ("TR"), _T ("BG"), _T ("HR"), _T ("GR"), _T ("SP"), _T ("MK")
						,_T ("LT"), _T ("LV"), _T ("EE"), _T ("mda"), _T ("UA"), _T ("SE"), _T ("FI"), _T ("NO")
					,_T ("BE"), _T ("CN"), _T ("cyp"), _T ("KR"), _T ("JP"), _T ("BR"), _T ("AU"), _T ("CA")
						,_T ("IN"), _T ("MX"), _T ("ID"), _T ("AR"), _T ("CL")
				};
				return countries;
			}
		}
	}

	/// <summary>
	/// All four tables below hold 32 entries in the same order; index 0, for example, gives "deu",
	/// "de", 0x0407 and 0x0007.
	/// </summary>
	public class Languages
	{
		static string _T(string x) { return x; }

		public static string[] Format_3Letter
		{
			get
			{
				string[] languages = new string[]
				{
					_T ("deu"), _T ("eng"), _T ("ita"), _T ("fra"), _T ("spa"), _T ("hol"), _T ("ung"), _T ("tch")
					,_T ("slk"), _T ("rus"), _T ("rum"), _T ("pol"), _T ("dan"), _T ("trk"), _T ("usa"), _T ("bul")
					,_T ("hrv"), _T ("grc"), _T ("ser"), _T ("mak"), _T ("prt"), _T ("ltu"), _T ("lva"), _T ("est"),
					_T ("ukr"), _T ("svn"), _T ("swe"), _T ("fin"), _T ("nor"), _T ("chn"), _T ("kor"), _T ("jpn")			
				};
				return languages;
			}
		}

		public static string[] Format_2Letter {
			get {
				string[] languages = new string[]
				{
					_T ("de"), _T ("en"), _T ("it"), _T ("fr"), _T ("es"), _T ("nl"), _T ("hu"), _T ("cs")
						,_T ("sk"), _T ("ru"), _T ("ro"), _T ("pl"), _T ("da"), _T ("tr"), _T ("us"), _T ("bg")
						,_T ("hr"), _T ("el"), _T ("sr"), _T ("mk"), _T ("pt"), _T ("lt"), _T ("lv"), _T ("et")
						,_T ("uk"), _T ("sl"), _T ("sv"), _T ("fi"), _T ("no"), _T ("zh"), _T ("kr"), _T ("ja")			
				};
				return languages;
			}
		}

		/// <summary>
		/// Aligned with the string tables by index, so index 1 gives "eng", "en" and 0x0409.
		/// </summary>
		public static int[] Format_Lcid {
			get {
				int[] languages = new int[]
				{
					0x0407, 0x0409, 0x0410, 0x040C, 0x040a, 0x0413, 0x040e, 0x0405
						,0x041B, 0x0419, 0x0418, 0x0415, 0x0406, 0x041F, 0x0809, 0x0402
						,0x041a, 0x0408, 0x0c1a, 0x042f, 0x0816, 0x0427
						,0x0426, 0x0425, 0x0422, 0x0424, 0x041D, 0x040b, 0x0414, 0x0804
						,0x0412, 0x0411					
				};
				return languages;
			}
		}
		/// <summary>
		/// Parallel to Format_Lcid but differs at some positions; at index 14 ("usa"/"us") it holds
		/// 0x0409 where Format_Lcid holds 0x0809.
		/// </summary>
		public static int[] Format_LcidForDisplay {
			get {
				int[] languages = new int[]
				{
					0x0007, 0x0809, 0x0010, 0x000C, 0x000a, 0x0013, 0x000e, 0x0005
						,0x001B, 0x0019, 0x0018, 0x0015, 0x0006, 0x001F, 0x0409, 0x0002
						,0x001a, 0x0008, 0x081a, 0x002f, 0x0016, 0x0027
						,0x0026, 0x0025, 0x0022, 0x0024, 0x001D, 0x000b, 0x0014, 0x0804
						,0x0012, 0x0011					
				};
				return languages;
			}
		}
	}
}
