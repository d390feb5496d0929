/*
 * Keeps a per-process cache of favourite values keyed by license id, reading each through IO on
 * first use and writing through IO on every save. Load and save helpers copy the value onto Flip
 * objects. A separate activation pass collects activated license ids between
 * BeginLicenseActivation and EndLicenseActivation, then rewrites the stored favourites and clears
 * all cached state.
 */
using System;
using System.Collections.Generic;
using Lic3Lib;
using System.Linq;

namespace Lic3Conf {
	internal class FavouriteManager
	{
		private static readonly Lazy<FavouriteManager> lazy =
			new Lazy<FavouriteManager>(() => new FavouriteManager());

		/// <summary>
		/// Holds the flip being loaded on this thread; SaveFavouriteValue_fromFlip skips that flip,
		/// so a save reached during its load writes nothing.
		/// </summary>
		[ThreadStatic] private static object _tlsCurrentLoadObject = null;

		private Dictionary<string, int> _favStates = null;
		private HashSet<string> _activatedLicIds = null;

		// 外部接口
		internal Func<string, int, int> IO_GetFavouriteForLicense_Fun { get; set; }
		internal Action<int, string> IO_SetFavouriteForLicense_Fun { get; set; }

		public static FavouriteManager Instance { get { return lazy.Value; } }

		private FavouriteManager()
		{
			this._favStates = new Dictionary<string, int>();
			this._activatedLicIds = new HashSet<string>();

			this.IO_GetFavouriteForLicense_Fun = IO.Instance.favourite_GetForLicense;
			this.IO_SetFavouriteForLicense_Fun = IO.Instance.SetFavourite_forLicense;
		}

		public void Reset()
		{
			_favStates.Clear();
			_activatedLicIds.Clear();
		}
		
		public void SaveFavouriteValue(string id, int favState)
		{
			if (string.IsNullOrEmpty(id)) return;

			this.IO_SetFavouriteForLicense_Fun(favState, id);
			if (this._favStates.ContainsKey(id)) {
				this._favStates[id] = favState;
			} else {
				this._favStates.Add(id, favState);
			}
		}

		public void SaveFavouriteValue_fromFlip(Flip flip)
		{
			if (_tlsCurrentLoadObject != null && _tlsCurrentLoadObject == flip) return;

			this.SaveFavouriteValue(flip.Id, flip.FavouriteState);
		}

		public void SaveFavouriteValue_fromFlips(Flip[] flips)
		{
			foreach (var flip in flips) {
				this.SaveFavouriteValue_fromFlip(flip);
			}
		}

		public int LoadFavouriteValue(string id, int def=0)
		{
			int result = 0;
			// An empty or null id returns 0 and ignores def.
			if(string.IsNullOrEmpty(id)) {
				return result;
			} else if (this._favStates.ContainsKey(id)) {
				return this._favStates[id];
			} else {
				// id不在_favStates中，则从文件中读取，且增加到map中
				result = this.IO_GetFavouriteForLicense_Fun(id, def);
				// Only the first read for an id uses def; later loads return the cached value even
				// if called with another default.
				this._favStates.Add(id, result);
				return result;
			}
		}

		public void LoadFavouriteValue_toFlip(Flip flip)
		{
			// With no stored value, an expired flip gets -100 and any other flip gets 0.
			_tlsCurrentLoadObject = flip;
			// default threshold means, not used to be favourite, could be prune
			flip.FavouriteState = this.LoadFavouriteValue(flip.Id, flip.IsExpired ? -100 : 0);
			_tlsCurrentLoadObject = null;
		}

		public void LoadFavouriteValues_toFlips(Flip[] flips)
		{
			foreach (var flip in flips) {
				this.LoadFavouriteValue_toFlip(flip);
			}
		}

		internal void BeginLicenseActivation()
		{
			this._activatedLicIds.Clear();
		}

		// BackLic3Conf中调用
		internal void AddActivatedId(string cord, int workplace, uint firmcode)
		{
			var licId = Flip.CreateId(cord, workplace, firmcode);
			this._activatedLicIds.Add(licId);
		}

		// BackLic3Conf中调用
		internal void EndLicenseActivation()
		{
			// With no ids added, nothing is written, but Reset still runs.
			if(_activatedLicIds.Any()) {
				var allFavValues = IO.Instance.favourite_GetAll();
				if(allFavValues != null) {
					foreach (var kv in allFavValues) {
						// 激活和未过期的软件，自动避免清除功能。
						// 最新软件从老版本升级的情况下，不会遗忘过去的license
						if(!_activatedLicIds.Contains(kv.Key)) {
							int v = 0;
							// Stored ids not in this activation drop to 0 only if their value
							// parses as a positive integer; for example "5" becomes 0, while
							// "-100" or text is left alone.
							if (int.TryParse(kv.Value, out v) && v > 0) {
								IO.Instance.SetFavourite_forLicense(0, kv.Key);
							}
						}
					}
				}

				foreach (var id in _activatedLicIds) {
					// Every activated id is set to 100.
					IO.Instance.SetFavourite_forLicense(100, id);
				}
			}

			// Also clears the favourite cache, so the next load reads the values just written.
			this.Reset();
		}
	}
}
