// Replacement for the ticket analysis of the Lic3Lib library, which can't be had: the library's own
// plain logic, done for real, on the data of the ticket and of the containers.
using System.Collections.Generic;
using System.Linq;

namespace Lic3Lib
{
    /// <summary>
    /// What can be done with a licence, worked out from its ticket and its containers.
    /// </summary>
    public partial class TicketOperationsForUi
    {
        public bool Update;
        public bool Return;
        public bool Confirm;
        public bool HasBorrowedLicenses;
        public bool DoContainerRemove;
        /// <summary>
        /// A local container that holds the licence while the ticket lists it elsewhere.
        /// </summary>
        public string Derelict_Container = string.Empty;
        public List<string> ContainerForRemoval = new List<string>();
        public List<TicketLicense> LicenseForConfirm = new List<TicketLicense>();
    }

    public class ClioOp
    {
        private readonly ITicket ticket;

        private ClioOp(ITicket ticket)
        {
            this.ticket = ticket;
            Operations = new TicketOperationsForUi();
        }

        public TicketOperationsForUi Operations { get; private set; }

        /// <summary>
        /// Compares the ticket with the containers that hold the same product key, or with the one
        /// given container only.
        /// </summary>
        public static ClioOp Analyse_Ticket_Clios(ITicket ticket, IEnumerable<Clio> clios, Clio clio = null)
        {
            ClioOp result = new ClioOp(ticket);
            TicketOperationsForUi ops = result.Operations;
            string key = Support.normalizeProductKey(ticket.Id);
            List<Clio> own = clio != null ? new List<Clio> { clio } :
                clios.Where(c => c.Workplace != 0 && Support.normalizeProductKey(c.ProductKey) == key).ToList();
            HashSet<string> listed = new HashSet<string>(ticket.LicenseInfo.Select(l => l.Container));

            ops.HasBorrowedLicenses = own.Any(c => c.BorrowedLicenses != null && c.BorrowedLicenses.Count > 0);
            ops.Update = own.Any(c => ticket.LicenseInfo.Any(l => l.Container == c.Cord && l.MaintenanceEndVersion > c.MaintenanceEndVersion));
            ops.Return = own.Any(c => c.Server == CmAccessHelper.localhost && c.BorrowType != ClioBorrowType.nestedBorrow && listed.Contains(c.Cord));
            ops.LicenseForConfirm = ticket.LicenseInfo.Where(l => l.IsConfirmed == ConfirmCompletedStatus.Missing && own.Any(c => c.Cord == l.Container)).ToList();
            ops.Confirm = ops.LicenseForConfirm.Count > 0;

            List<string> unlisted = own.Where(c => c.Server == CmAccessHelper.localhost && !listed.Contains(c.Cord))
                                       .Select(c => c.Cord).Distinct().ToList();
            if (ticket.LicenseInfo.Count == 0)
            {
                // The ticket grants nothing any more: the local containers drop the licence.
                ops.ContainerForRemoval = unlisted;
                ops.DoContainerRemove = unlisted.Count > 0;
            }
            else
            {
                ops.Derelict_Container = unlisted.FirstOrDefault() ?? string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Writes the product key into the ticket's containers that hold none; true when any was
        /// written.
        /// </summary>
        public bool WriteTicket_intoMatchingClios()
        {
            bool wrote = false;
            foreach (string container in ticket.LicenseInfo.Select(l => l.Container).Distinct())
            {
                if (ClioReader.Instance.WriteProductKey(container, ticket.Id)) wrote = true;
            }
            return wrote;
        }
    }
}
