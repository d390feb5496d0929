/*
 * Holds, as one shared instance, the licences of all containers in the collections the views bind
 * to, and rebuilds them on the UI thread whenever the shared licence event is raised. Read turns
 * the reader's Clio records into flips, loads their favourite values and lets each flip with a
 * full-length product key check its ticket. It drops the containers that check hands back, then
 * refills DataFlip, ProductKeys and ExpanderGroups. SetTicketIdComment_byTicket stands apart: it
 * sets TicketComment from where a ticket's key is found.
 */
using Lic3Conf.Events;
using Lic3Conf.Helper;
using Lic3Conf.Interfaces;
using Lic3Conf.Model;
using Lic3Lib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Lic3Conf
{
    /// <summary>
    /// The licences of all containers, as the activate and licence views show them. Any raise of
    /// the licence data changed event reads them again.
    /// </summary>
    public class ActivateViewModel : INotifyPropertyChanged, IAccessFlips
    {
        /// <summary>
        /// Built when the class is first used, so the event subscription in the constructor exists
        /// from then on.
        /// </summary>
        private static readonly ActivateViewModel instance = new ActivateViewModel();
        public static ActivateViewModel Instance { get { return instance; } }

        private bool reading;
        private bool readAgain;
        private string ticketId = string.Empty;
        private string ticketComment = string.Empty;

        private ActivateViewModel()
        {
            DataFlip = new ObservableCollection<Flip>();
            ProductKeys = new ObservableCollection<ProductKeyLine>();
            ExpanderGroups = new ObservableCollection<ExpanderGroup>();
            // Nine entries whose stored text comes from the resources BorrowTimeValue_1 to
            // BorrowTimeValue_9; a missing resource gives a null IOText.
            BorrowItems = new ObservableCollection<BorrowItem>(Enumerable.Range(1, 9).Select(n =>
                new BorrowItem { IOText = Properties.Resources.ResourceManager.GetString("BorrowTimeValue_" + n) }));
            // The handler ignores sender and arguments and moves every raise onto the UI thread,
            // where the collections are changed.
            BaseEvent<EventArgs>.Raised += (sender, args) => ThreadContext.InvokeOnUiThread(Read);
        }

        public string TicketId
        {
            get { return ticketId; }
            // Raises the change even when the value stays the same.
            set { ticketId = value; RaisePropertyChanged("TicketId"); }
        }

        public string TicketComment
        {
            get { return ticketComment; }
            private set { ticketComment = value; RaisePropertyChanged("TicketComment"); }
        }

        public ObservableCollection<Flip> DataFlip { get; private set; }
        public ObservableCollection<ProductKeyLine> ProductKeys { get; private set; }
        public ObservableCollection<ExpanderGroup> ExpanderGroups { get; private set; }
        public ObservableCollection<BorrowItem> BorrowItems { get; private set; }

        /// <summary>
        /// The flip with the highest positive favourite value, else null.
        /// </summary>
        public Flip FavouriteFlip
        {
            // OrderByDescending is stable, so on a tie the flip that comes first in DataFlip wins;
            // values 0, 30 and 100 give the 100 flip, and all zero or negative give null.
            get { return DataFlip.Where(f => f.FavouriteState > 0).OrderByDescending(f => f.FavouriteState).FirstOrDefault(); }
        }

        public ObservableCollection<Flip> Get() { return DataFlip; }

        public event EventHandler<EventArgs> ReadCompleted;

        /// <summary>
        /// Reads the containers and fills the lists. A read asked for while one runs follows it.
        /// </summary>
        public void Read()
        {
            // A call that arrives while a read runs, for example from the message loop of the box
            // ReadOnce may show, only asks for one more pass; three such calls still cause a
            // single extra pass.
            if (reading)
            {
                readAgain = true;
                return;
            }
            reading = true;
            try
            {
                do
                {
                    readAgain = false;
                    ReadOnce();
                } while (readAgain);
            }
            finally
            {
                // Reset even when ReadOnce throws, so later calls are not all turned into requests
                // for another pass; ReadCompleted is then not raised.
                reading = false;
            }
            ReadCompleted?.Invoke(this, EventArgs.Empty);
        }

        private void ReadOnce()
        {
            // Materialised once so the flips, their item lists and the ticket checks all see the
            // same records.
            List<Clio> clios = ClioReader.Instance.Get().ToList();
            Flip[] flips = Flip.BuildFromClio(clios, (source, args) => args.Items.AddRange(clios));
            FavouriteManager.Instance.LoadFavouriteValues_toFlips(flips);
            List<string> containers = new List<string>();
            // Only flips whose product key has exactly 31 characters get the check; the others
            // keep their defaults.
            foreach (Flip flip in flips.Where(f => f.model.ProductKey != null && f.model.ProductKey.Length == 31))
            {
                // The call may add containers to the list through ref; they are removed from the
                // reader in one go after the loop.
                flip.UpdateProperty_CanUpgrade_CanReturn(LicenseCentral.Instance.GetTicket(flip.model.ProductKey), clios, ref containers);
            }
            if (containers.Count > 0) ClioReader.Instance.RemoveContainers(containers);

            // Cleared and refilled in place, since the views hold these very collections.
            DataFlip.Clear();
            ProductKeys.Clear();
            ExpanderGroups.Clear();
            foreach (Flip flip in flips) DataFlip.Add(flip);
            foreach (string key in flips.Select(f => f.model.ProductKey).Where(k => !string.IsNullOrEmpty(k)).Distinct())
                ProductKeys.Add(new ProductKeyLine { text = key });
            foreach (IGrouping<string, Flip> server in flips.GroupBy(f => f.Server))
                ExpanderGroups.Add(new ExpanderGroup(server.OrderByDescending(f => f.Significance)));
            // FavouriteFlip is computed from DataFlip, so its bindings are told to read it again.
            RaisePropertyChanged("FavouriteFlip");

            // The message is a static left by the last BuildFromClio; without a main window
            // nothing is shown.
            if (!string.IsNullOrEmpty(Flip.ErrorMessage_fromBuildFromClio))
                MainWindow.Instance()?.ShowMessage_withCaption(Flip.ErrorMessage_fromBuildFromClio, App.appName);
        }

        /// <summary>
        /// Tells where the ticket's licence is, by the containers that hold its product key.
        /// </summary>
        public void SetTicketIdComment_byTicket(ITicket ticket, IEnumerable<Clio> clios)
        {
            string key = Support.normalizeProductKey(ticket.Id);
            // Only records with a non-zero Workplace count; atHand is the part of them on the
            // local server.
            List<Clio> matching = clios.Where(c => c.Workplace != 0 && Support.normalizeProductKey(c.ProductKey) == key).ToList();
            List<Clio> atHand = matching.Where(c => c.Server == CmAccessHelper.localhost).ToList();
            // Checked in this order: nowhere, then any expired local copy, then local copies with
            // or without others elsewhere, else only remote ones. Remote ones count as the maximum
            // once they reach the ticket's LicenseInfo count. Three matches with one valid local
            // copy give AtHandElsewhere; two remote matches against a count of two give Maximum.
            if (matching.Count == 0)
                TicketComment = Properties.Resources.TicketComment_NoWhere;
            else if (atHand.Any(c => c.UsagePeriodEndExpired))
                TicketComment = Properties.Resources.TicketComment_AtHandExpired;
            else if (atHand.Count > 0)
                TicketComment = atHand.Count < matching.Count ? Properties.Resources.TicketComment_AtHandElsewhere : Properties.Resources.TicketComment_AtHand;
            else
                TicketComment = matching.Count >= ticket.LicenseInfo.Count ? Properties.Resources.TicketComment_Maximum : Properties.Resources.TicketComment_Elsewhere;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
    }
}
