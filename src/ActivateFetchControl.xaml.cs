/*
 * Fetches the licence of Ticket into a local container the user picks, then brings the rest of the
 * application up to date. On load it shows the ticket id and fills the container list. Fetch_Click
 * runs the fetch on a worker thread and marks the licences that reached the chosen container as
 * favourites between BeginLicenseActivation and EndLicenseActivation. It then has TicketControl
 * check the ticket again and raises the shared event. Ticket and TicketControl must be set before
 * the control loads or is clicked.
 */
using Lic3Conf.Events;
using Lic3Lib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Lic3Conf
{
    /// <summary>
    /// Interaction logic for ActivateFetchControl.xaml: fetches a valid ticket's licence into a
    /// local container.
    /// </summary>
    public partial class ActivateFetchControl : UserControl
    {
        public ITicket Ticket { get; set; }
        public IEnumerable<Clio> Clios_byTicket { get; set; }
        public ActivateStartControl TicketControl { get; set; }

        public ActivateFetchControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _ticketId.Text = Ticket.Id;
            FillContainers();
        }

        private void FillContainers()
        {
            SelectableComboBoxItem[] items = ClioReader.Instance.LocalContainers().Select(c => new SelectableComboBoxItem(c, true)).ToArray();
            // With no local container the list gets Empty()'s items instead, so the box never
            // stands bare, and index 0 selects its first entry.
            _containers.ItemsSource = items.Length > 0 ? items : SelectableComboBoxItem.Empty();
            _containers.SelectedIndex = 0;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            ClioReader.Instance.FetchLastTimeOnce();
            FillContainers();
        }

        private async void Fetch_Click(object sender, RoutedEventArgs e)
        {
            SelectableComboBoxItem container = _containers.SelectedItem as SelectableComboBoxItem;
            // Nothing happens without a selection or on an entry that is not selectable.
            if (container == null || !container.IsSelectable) return;
            // Copied into a local so the worker uses the ticket of the click even if the property
            // changes meanwhile.
            ITicket ticket = Ticket;
            // A non-empty string from the fetch is its error text; null or empty means success.
            string errorText = await Task.Run(() => ticket.Fetch_intoContainer(container.ValueAsString));
            if (!string.IsNullOrEmpty(errorText))
            {
                MainWindow.Instance().ShowMessage_withCaption(errorText, Properties.Resources.FetchFailed);
                return;
            }
            ClioReader.Instance.FetchLastTimeOnce();
            // Both sides are normalised, so keys that differ only in form still match.
            string key = Support.normalizeProductKey(ticket.Id);
            FavouriteManager.Instance.BeginLicenseActivation();
            // Only licences in the chosen container with the ticket's key are added. Per the
            // favourite tests, EndLicenseActivation then gives them the top favourite value and
            // clears the positive values of all others.
            foreach (Clio clio in ClioReader.Instance.Get().Where(c => c.Cord == container.ValueAsString && Support.normalizeProductKey(c.ProductKey) == key))
                FavouriteManager.Instance.AddActivatedId(clio.Cord, clio.Workplace, clio.dataSource.FirmCode);
            FavouriteManager.Instance.EndLicenseActivation();
            TicketControl.CheckTicketRepeat(true);
            // ActivateViewModel handles every raise by reading all containers again on the UI
            // thread.
            BaseEvent<EventArgs>.Raise(this, EventArgs.Empty);
        }
    }
}
