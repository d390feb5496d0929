// Replacement for the container data of the Lic3Lib library, which can't be had. What the program
// computes from the data is the library's own plain logic, done for real; the borrow from and the
// return to a network server belong to the licence server's stand-in and are refused.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Lic3Lib
{
    public enum TrialType { standard, none, olive }
    public enum CustomerAudienceType { standard, evaluation, internalD }
    public enum ClioBorrowType { none, fetchable, nestedBorrow }

    public class DataSource
    {
        public string Servername { get; set; }
        public uint FirmCode { get; set; }
    }

    public class TimebombTrial
    {
        public DateTime UsagePeriodEnd { get; set; }
    }

    /// <summary>
    /// A point in time as seconds since 1970-01-01 UTC.
    /// </summary>
    public class CmTime
    {
        public long Seconds { get; set; }
        public DateTime GetDateTime() { return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(Seconds); }
    }

    /// <summary>
    /// One licence in a container (cord) of a server, as the runtime lists it.
    /// </summary>
    public class Clio
    {
        public Clio()
        {
            dataSource = new DataSource();
            Users = new List<string>();
            ModuleCodes = new List<uint>();
        }

        public DataSource dataSource { get; set; }
        public string Server { get { return dataSource.Servername; } }
        public string Cord { get; set; }
        public int Workplace { get; set; }
        public int ErrorCode { get; set; }
        public TrialType TrialType { get; set; }
        public CustomerAudienceType LicenseType { get; set; }
        public ClioBorrowType BorrowType { get; set; }
        public string DisplayName { get; set; }
        public string ProductKey { get; set; }
        public string ClientId { get; set; }
        public int LicenseCentralId { get; set; }
        /// <summary>
        /// DateTime.MinValue or MaxValue mean no end date.
        /// </summary>
        public DateTime UsagePeriodEnd { get; set; }
        public TimebombTrial TimebombTrial { get; set; }
        public uint Units { get; set; }
        public uint Free { get; set; }
        public List<string> Users { get; set; }
        public List<string> BorrowedLicenses { get; set; }
        public CmTime BorrowExpirationTime { get; set; }
        public uint MaintenanceEndVersion { get; set; }
        public bool DevMax { get; set; }
        public List<uint> ModuleCodes { get; set; }
        /// <summary>
        /// Index into GlobalIncludes__ObvoNia_UtilityLanguage.Countries.
        /// </summary>
        public int Country { get; set; }
        /// <summary>
        /// Bit i set: the language at index i of GlobalIncludes__ObvoNia_UtilityLanguage.Languages.
        /// </summary>
        public ulong LanguageMask { get; set; }

        public BitArray Languages { get { return new BitArray(BitConverter.GetBytes(LanguageMask)); } }

        public bool UsagePeriodEndExpired
        {
            get { return UsagePeriodEnd != DateTime.MinValue && UsagePeriodEnd != DateTime.MaxValue && UsagePeriodEnd < DateTime.Now; }
        }

        /// <summary>
        /// A licence whose units no network server hands out.
        /// </summary>
        public bool UnitsAreLocalOnly { get { return BorrowType != ClioBorrowType.fetchable; } }

        /// <summary>
        /// The candidate that lent this borrowed licence: same product key, fetchable, not on
        /// localhost.
        /// </summary>
        public Clio findBorrowServer(IEnumerable<Clio> candidates)
        {
            string key = Support.normalizeProductKey(ProductKey);
            return candidates.FirstOrDefault(c => c.BorrowType == ClioBorrowType.fetchable &&
                                                  c.Server != CmAccessHelper.localhost &&
                                                  Support.normalizeProductKey(c.ProductKey) == key);
        }

        public string DoBorrowFetch(TimeSpan borrowPeriod)
        {
            return LicenseCentral.Instance.RefusalText;
        }

        public void DoBorrowReturn_fromClio(Clio server)
        {
            throw new InvalidOperationException(LicenseCentral.Instance.RefusalText);
        }

        /// <summary>
        /// The index of the first set bit, 0 when none is set.
        /// </summary>
        public static int effectiveCountryFromBitArray(BitArray bits)
        {
            for (int i = 0; i < bits.Length; i++)
            {
                if (bits[i]) return i;
            }
            return 0;
        }

        public static class IpLookup
        {
            private static readonly Dictionary<string, string> cache = new Dictionary<string, string>();

            /// <summary>
            /// The server's address by name lookup, cached; null when the name is unknown.
            /// </summary>
            public static string lookup_Get(string server)
            {
                if (string.IsNullOrEmpty(server)) return null;
                lock (cache)
                {
                    string address;
                    if (!cache.TryGetValue(server, out address))
                    {
                        try
                        {
                            address = Dns.GetHostAddresses(server).Select(a => a.ToString()).FirstOrDefault();
                        }
                        catch (SocketException)
                        {
                            address = null;
                        }
                        cache[server] = address;
                    }
                    return address;
                }
            }
        }
    }
}
