// Stand-in for the CodeMeter runtime and its devices, which these machines lack. Its containers are
// the ones listed in containers.json beside the program; keys written into them and containers
// dropped from them are kept while the program runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace Lic3Lib
{
    public class CmApi
    {
        public Version CmGetVersion(object handle) { return CmAccessHelper.GetCMVersion(); }
    }

    public static class CmAccessHelper
    {
        /// <summary>
        /// The server name of the containers on this machine.
        /// </summary>
        public const string localhost = "localhost";
        public static readonly CmApi cmApi = new CmApi();

        /// <summary>
        /// The stand-in's own version.
        /// </summary>
        public static Version GetCMVersion() { return new Version(6, 20, 0, 0); }
    }

    public sealed class ClioReader
    {
        private static readonly Lazy<ClioReader> lazy = new Lazy<ClioReader>(() => new ClioReader());
        public static ClioReader Instance { get { return lazy.Value; } }

        private readonly object sync = new object();
        private readonly HashSet<string> removed = new HashSet<string>();
        private readonly Dictionary<string, string> writtenKeys = new Dictionary<string, string>();
        private List<Clio> clios;

        /// <summary>
        /// The licences of all containers, read from the file once and then kept.
        /// </summary>
        public IEnumerable<Clio> Get()
        {
            lock (sync)
            {
                return Loaded().Where(c => !removed.Contains(c.Cord)).ToList();
            }
        }

        /// <summary>
        /// The next Get reads the file again.
        /// </summary>
        public void FetchLastTimeOnce()
        {
            lock (sync) clios = null;
        }

        public IEnumerable<string> LocalContainers()
        {
            return Get().Where(c => c.Server == CmAccessHelper.localhost).Select(c => c.Cord).Distinct().ToList();
        }

        public void RemoveContainers(IEnumerable<string> containers)
        {
            lock (sync) removed.UnionWith(containers);
        }

        /// <summary>
        /// Writes the key into the licences of the container that hold none; true when any was
        /// written.
        /// </summary>
        internal bool WriteProductKey(string container, string key)
        {
            lock (sync)
            {
                List<Clio> targets = Loaded().Where(c => c.Cord == container && string.IsNullOrEmpty(c.ProductKey)).ToList();
                targets.ForEach(c => c.ProductKey = key);
                if (targets.Count > 0) writtenKeys[container] = key;
                return targets.Count > 0;
            }
        }

        private List<Clio> Loaded()
        {
            if (clios != null) return clios;
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "containers.json");
            clios = File.Exists(path) ? new JavaScriptSerializer().Deserialize<List<Clio>>(File.ReadAllText(path)) : new List<Clio>();
            foreach (Clio c in clios)
            {
                string key;
                if (string.IsNullOrEmpty(c.ProductKey) && c.Cord != null && writtenKeys.TryGetValue(c.Cord, out key)) c.ProductKey = key;
            }
            return clios;
        }
    }

    public sealed class LicenseTracker
    {
        private static readonly Lazy<LicenseTracker> lazy = new Lazy<LicenseTracker>(() => new LicenseTracker());
        public static LicenseTracker Instance { get { return lazy.Value; } }

        /// <summary>
        /// Reads the containers once.
        /// </summary>
        public Task Initialize()
        {
            return Task.Run(() => ClioReader.Instance.Get());
        }
    }
}
