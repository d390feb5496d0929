// Replacement for the settings part of the Lic3Lib library, which can't be had: the library's own
// plain logic, done for real. The values live in a key=value text file in the program's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lic3Lib
{
    public sealed class IO
    {
        public enum LoggingEnum { None, Allmighty }
        public enum ModuleSetEnum { Unknown }
        /// <summary>
        /// The screens of the main window.
        /// </summary>
        public enum Lic3ConfScreen { Activate, Licenses, ReturnUpdate }

        private const string FavouritePrefix = "Favourite.";
        private static readonly Lazy<IO> lazy = new Lazy<IO>(() => new IO());
        public static IO Instance { get { return lazy.Value; } }

        private readonly string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lic3Conf.settings");
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        private IO()
        {
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                int p = line.IndexOf('=');
                if (p > 0) values[line.Substring(0, p).Trim()] = line.Substring(p + 1).Trim();
            }
        }

        internal string Get(string key)
        {
            string v;
            return values.TryGetValue(key, out v) ? v : null;
        }

        internal bool GetBool(string key, bool def)
        {
            bool v;
            return bool.TryParse(Get(key), out v) ? v : def;
        }

        private ulong GetNumber(string key)
        {
            ulong v;
            return ulong.TryParse(Get(key), out v) ? v : 0;
        }

        private void Set(string key, string value)
        {
            values[key] = value ?? string.Empty;
            File.WriteAllLines(path, values.Select(kv => kv.Key + "=" + kv.Value));
        }

        public LoggingEnum Logging
        {
            get { LoggingEnum v; return Enum.TryParse(Get("Logging"), out v) ? v : LoggingEnum.None; }
        }

        public string ImportantConfigurationInformation { get { return Get("ImportantConfigurationInformation") ?? string.Empty; } }

        public string StartupProductKey
        {
            get { return Get("StartupProductKey") ?? string.Empty; }
            set { Set("StartupProductKey", value); }
        }

        public int favourite_GetForLicense(string id, int def)
        {
            int v;
            return int.TryParse(Get(FavouritePrefix + id), out v) ? v : def;
        }

        public void SetFavourite_forLicense(int value, string id)
        {
            Set(FavouritePrefix + id, value.ToString());
        }

        /// <summary>
        /// Every stored favourite value by licence id, as a copy that may be changed while stored
        /// values are set.
        /// </summary>
        public Dictionary<string, string> favourite_GetAll()
        {
            return values.Where(kv => kv.Key.StartsWith(FavouritePrefix))
                         .ToDictionary(kv => kv.Key.Substring(FavouritePrefix.Length), kv => kv.Value);
        }

        public bool DoAutoUpdate { get { return GetBool("DoAutoUpdate", true); } }

        // DevMax overrides: 0 or Unknown when unset.
        public int Version { get { return (int)GetNumber("Version"); } }
        public ulong Countries { get { return GetNumber("Countries"); } }
        public ulong Languages { get { return GetNumber("Languages"); } }
        public ModuleSetEnum ModuleSet
        {
            get { ModuleSetEnum v; return Enum.TryParse(Get("ModuleSet"), out v) ? v : ModuleSetEnum.Unknown; }
        }

        /// <summary>
        /// Stores the two server settings of the main window.
        /// </summary>
        public void SetServers(bool useVendorServers, string customServers)
        {
            values["UseVendorServers"] = useVendorServers.ToString();
            Set("CustomServers", customServers);
        }
    }

    public sealed class IOlazy
    {
        private static readonly Lazy<IOlazy> lazy = new Lazy<IOlazy>(() => new IOlazy());
        public static IOlazy Instance { get { return lazy.Value; } }

        public bool IsDormerioExistingLocal { get { return IO.Instance.GetBool("DormerioExistingLocal", false); } }
    }
}
