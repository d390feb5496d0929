using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GlobalIncludes__ObvoNia_UtilityLanguage;

namespace Lic3Conf
{
    /// <summary>
    /// Display names of modules, countries and languages. Module texts are registered per
    /// 2-letter language code; a licence sees the texts of its own languages.
    /// </summary>
    public class ModIdDb
    {
        /// <summary>
        /// Pseudo-language of the language-free licences, those whose module codes hold 100504.
        /// </summary>
        public const string Generic = "Generic";
        public const uint GenericModuleCode = 100504;

        /// <summary>
        /// Module id to its text and the languages it is registered for; null means every one.
        /// </summary>
        private readonly Dictionary<uint, KeyValuePair<string, HashSet<string>>> modules = new Dictionary<uint, KeyValuePair<string, HashSet<string>>>();

        public void AddText_withId_inLanguages(string text, uint id, string[] languages = null)
        {
            modules[id] = new KeyValuePair<string, HashSet<string>>(text, languages == null ? null : new HashSet<string>(languages));
        }

        public IEnumerable<string> GetDisplayNamesOfModules_forLanguages(IEnumerable<uint> moduleCodes, BitArray languages)
        {
            List<uint> codes = moduleCodes.ToList();
            IEnumerable<string> licenceLanguages = codes.Contains(GenericModuleCode) ?
                new[] { Generic } : SetIndexes(languages, Languages.Format_2Letter.Length).Select(i => Languages.Format_2Letter[i]);
            foreach (uint code in codes)
            {
                KeyValuePair<string, HashSet<string>> module;
                if (modules.TryGetValue(code, out module) && (module.Value == null || module.Value.Overlaps(licenceLanguages)))
                    yield return module.Key;
            }
        }

        public static IEnumerable<string> GetDisplayNameOfLanguages(BitArray languages)
        {
            int[] lcids = Languages.Format_LcidForDisplay;
            return SetIndexes(languages, lcids.Length).Select(i => new CultureInfo(lcids[i]).DisplayName).ToList();
        }

        /// <summary>
        /// The region's name for the country index; its 3-letter form when no region has that
        /// code; the default for index 0 or one out of range.
        /// </summary>
        public static string GetDisplayText_forCountry_orDefault(int country, string defaultText)
        {
            string[] codes = Countries.Format_2Letter;
            if (country <= 0 || country >= codes.Length) return defaultText;
            try
            {
                return new RegionInfo(codes[country]).DisplayName;
            }
            catch (ArgumentException)
            {
                return Countries.Format_3Letter[country];
            }
        }

        private static IEnumerable<int> SetIndexes(BitArray bits, int count)
        {
            return Enumerable.Range(0, Math.Min(bits.Length, count)).Where(i => bits[i]);
        }
    }
}
