/*
 * Lets the user upgrade or return the license entry selected in MainSelectionBox, with the shared
 * ActivateViewModel singleton as data context. On load, a non-administrator on Windows Server gets
 * the admin dialog; anyone else gets FavouriteFlip made current in the DataFlip view. A return
 * runs the entry's own DoReturn on a worker thread while the main window shows its spinner. On
 * failure it shows the message, with Ignore and Retry when retry actions exist. On success it
 * raises the event and sets TicketId to the product key.
 */
using Lic3Conf.Events;
using Lic3Conf.Interfaces;
using Lic3Lib;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Lic3Conf
{
    /// <summary>
    /// Interaction logic for LicenseReturnControl.xaml
    /// </summary>
    public partial class LicenseReturnControl : UserControl
    {
        /// <summary>
        /// The default provider can be swapped through OperationProvider; only Uprade_Click uses
        /// it, while returns go through the selected Flip's own TicketOperations.
        /// </summary>
        ITicketOperations _OperationProvider = new TicketOperationsWithUI();

        public ITicketOperations OperationProvider { get { return _OperationProvider; } set { _OperationProvider = value; } }

        public LicenseReturnControl()
        {
            InitializeComponent();
            this.DataContext = ActivateViewModel.Instance;
            Loaded += LicenseReturnControl_Loaded;
        }


        private void LicenseReturnControl_Loaded(object sender, RoutedEventArgs e)
        {
            //Administrationsrechte prüfen, sind diese nicht vorhanden, Hinweis zeigen
            if (!App.IsAdministrator() && App.IsWindowsServer())
            {
                // Returning here skips making FavouriteFlip current.
                MainWindow.Instance().ShowAdminDialog();
                return;
            }

            var current = CollectionViewSource.GetDefaultView(ActivateViewModel.Instance.DataFlip);
            current.MoveCurrentTo(ActivateViewModel.Instance.FavouriteFlip);
        }

        private async void Uprade_Click(object sender, RoutedEventArgs e)
        {
            var flip = MainSelectionBox.SelectedItem as Flip;
            if (flip == null) return;

            // The single selection is wrapped as a one-element sequence, and the event is raised
            // only after the update finishes.
            await OperationProvider.UpdateLicensesAsync(Enumerable.Repeat(flip, 1));
            BaseEvent<EventArgs>.Raise(this, EventArgs.Empty);
        }

        private async void Return_Click(object sender, RoutedEventArgs e)
        {
            var si = MainSelectionBox.SelectedItem as Flip;
            if (si == null) return; 
            IMainWindowServable _mws = MainWindow.Instance();
            if (_mws == null) return;

            // The finally block turns the spinner off even when DoReturn throws, and also before
            // any retry chosen in the message box runs.
            MainWindow.Instance().SetSpinningState(true);
            try
            {

                // The matching ticket id is cleared before the return starts.
                if (ActivateViewModel.Instance.TicketId == si.Ticket)
                    ActivateViewModel.Instance.TicketId = string.Empty;

                // The result carries the message, optional retry actions and the
                // ServerOverloadRetry flag.
                var errorMessage = await Task.Run(() =>
                {
                    return si.TicketOperations.DoReturn();
                });

                // An empty message means success.
                if (errorMessage.message.Length > 0)
                {
                    if (errorMessage.retry!=null && errorMessage.retry.Count>0)
                    {
                        var mbp = new MessageBoxParameter();
                        mbp.Caption = Lic3Conf.Properties.Resources.ReturnFailed;
                        mbp.Text = errorMessage.message;

                        mbp.Button = new TWithIndex<string>(new string[] { Lic3Conf.Properties.Resources.MainIgnore, Lic3Conf.Properties.Resources.MainRetry });
                        // Retry yields mbp again if any action fails and null otherwise, and
                        // Ignore yields null.
                        mbp.ButtonFunc = async (a) =>
                        {
                            if (a==Lic3Conf.Properties.Resources.MainRetry)
                            {
                                return await Task.Run(() =>
                                    {
                                        bool allSucceeded = true;
                                        // No early exit, so every action runs: with three actions
                                        // and the second failing, all three run and mbp is
                                        // returned.
                                        foreach (var retryAction in errorMessage.retry)
                                        {
                                            if (!retryAction()) allSucceeded = false;
                                        }

                                        if (!allSucceeded)
                                            return mbp;

                                        //Return ticket id
                                        ActivateViewModel.Instance.TicketId = si.model.ProductKey;
                                        return null;
                                    }
                                );
                            }
                            return null;
                        };

                        MainWindow.Instance().ShowMessageBoxParameter(mbp);
                    }
                    else
                        MainWindow.Instance().ShowMessage_withCaption(errorMessage.message, Lic3Conf.Properties.Resources.ReturnFailed);
                }
                else
                {
                    // The event is raised before the optional ten-second wait, so TicketId is set
                    // only after it.
                    BaseEvent<EventArgs>.Raise(this, EventArgs.Empty);

                    //wait because of the quantity manager scan
                    if (errorMessage.ServerOverloadRetry)
                        await Task.Delay(10000);
 
                    //Return ticket id
                    ActivateViewModel.Instance.TicketId = si.model.ProductKey;
                }
            }finally
            {
                MainWindow.Instance().SetSpinningState(false);
            }
        }

        private void _InfoPopup__Opened(object sender, EventArgs e)
        {
            // Only acts for a popup that exists and is open.
            if (_InfoPopup_ == null) return;
            if (!_InfoPopup_.IsOpen) return;

            MainWindow mw = System.Windows.Application.Current.MainWindow as MainWindow;
            if (mw != null)
            {
                // The main window's location handler is reused so it can react to the opened
                // popup.
                mw.Window_LocationChanged(sender, e);
            }
        }
    }
}
