// Stand-in for the licence server that the Lic3Lib library talks to, which can't be had here. It
// always refuses: no ticket is valid, and every confirmation, fetch, return and update is refused
// with the error text of ErrorCode. No key, setting or date makes it accept.
using System;
using System.Collections.Generic;

namespace Lic3Lib
{
    public enum AbortOkRetry { Abort, Ok, Retry }
    public enum ConfirmCompletedStatus { Done, InProgress, NotForThisContainer, Missing }

    public class CmActStorability
    {
        public uint FirmCode { get; set; }
    }

    /// <summary>
    /// One licence that a ticket grants, and the container that holds it.
    /// </summary>
    public class TicketLicense
    {
        public TicketLicense()
        {
            StorabilityCmAct = new List<CmActStorability>();
        }

        public string Container { get; set; }
        public ConfirmCompletedStatus IsConfirmed { get; set; }
        public uint MaintenanceEndVersion { get; set; }
        public List<CmActStorability> StorabilityCmAct { get; set; }
    }

    public interface ITicket
    {
        string Id { get; }
        bool Valid { get; }
        string ErrorText { get; }
        List<TicketLicense> LicenseInfo { get; }
        AbortOkRetry ConfirmLicense(string container, uint firmCode);
        /// <summary>
        /// Fetches the ticket's licence into the container; gives the error text, empty on success.
        /// </summary>
        string Fetch_intoContainer(string container);
    }

    public class Ticket : ITicket
    {
        internal Ticket(string id)
        {
            Id = id;
            ErrorText = LicenseCentral.Instance.RefusalText;
            LicenseInfo = new List<TicketLicense>();
        }

        public string Id { get; private set; }
        public bool Valid { get { return false; } }
        public string ErrorText { get; private set; }
        public List<TicketLicense> LicenseInfo { get; private set; }
        public AbortOkRetry ConfirmLicense(string container, uint firmCode) { return AbortOkRetry.Abort; }
        public string Fetch_intoContainer(string container) { return ErrorText; }
    }

    public class MessageWithRetry
    {
        public string message;
        public List<Func<bool>> retry;
        public bool ServerOverloadRetry;
    }

    public partial class TicketOperationsForUi
    {
        public MessageWithRetry DoReturn()
        {
            return new MessageWithRetry { message = LicenseCentral.Instance.RefusalText };
        }

        public string DoUpdate(bool doCleanup)
        {
            return LicenseCentral.Instance.RefusalText;
        }
    }

    public sealed class LicenseCentral
    {
        /// <summary>
        /// The error code of every refusal: "the license server refused the request".
        /// </summary>
        public const uint ErrorCode = 0x80040200;

        private static readonly Lazy<LicenseCentral> lazy = new Lazy<LicenseCentral>(() => new LicenseCentral());
        public static LicenseCentral Instance { get { return lazy.Value; } }

        private readonly Dictionary<string, Ticket> tickets = new Dictionary<string, Ticket>();

        public Func<uint, string> ErrorCodeLookup { get; set; }

        internal string RefusalText
        {
            get { return ErrorCodeLookup != null ? ErrorCodeLookup(ErrorCode) : string.Format("Error 0x{0:X8}", ErrorCode); }
        }

        /// <summary>
        /// Asks the server once per key; the answer is kept until SetDirty.
        /// </summary>
        public ITicket GetTicket(string key)
        {
            lock (tickets)
            {
                Ticket ticket;
                if (!tickets.TryGetValue(key, out ticket)) tickets[key] = ticket = new Ticket(key);
                return ticket;
            }
        }

        public void SetDirty(ITicket ticket)
        {
            lock (tickets) tickets.Remove(ticket.Id);
        }
    }
}
