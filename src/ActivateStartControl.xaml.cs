/*
 * A WPF control takes a 31-character ticket in an autocomplete box and checks it against the
 * license server and the local container list. CheckTicket fetches the ticket and the container
 * data in parallel, with a 30-second limit. It may confirm a pending license, retrying with
 * growing delays, and it reports problems as a validation error on the box. It then shows an
 * ActivateFetchControl for the ticket in the forward area. An interlocked flag lets only one check
 * run at a time, and a DispatcherTimer can repeat the check while checks return Retry. The typed
 * ticket id is saved when the dispatcher shuts down and restored when the control loads.
 */
using Lic3Conf.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Lic3Lib;
using Lic3Conf.Events;
using Lic3Conf.Model;
using System.Collections.ObjectModel;
using Xceed.Wpf.Toolkit;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Lic3Conf
{
    using Ticket = Lic3Lib.Ticket;

    /// <summary>
    /// Interaction logic for ActivateStartControl.xaml
    /// </summary>
    public partial class ActivateStartControl : UserControl
    {
        /// <summary>
        /// Main window services, taken from the MainWindow singleton when the control is built.
        /// </summary>
        internal IMainWindowServable        _mws;

        /// <summary>
        /// Counts down once per timer tick; CheckTicketRepeat(true) sets it to 5 and
        /// CheckTicketRepeat(false) clears it.
        /// </summary>
        private int checkTicketTimerCounter = 0;
        /// <summary>
        /// Re-runs CheckTicket on the box text; it starts only through CheckTicketRepeat(true) or
        /// after a check returns Retry.
        /// </summary>
        private DispatcherTimer checkTicketTimer;
        /// <summary>
        /// Number of checks in progress; the waiting overlay is shown when it rises from zero and
        /// hidden when it falls back to zero.
        /// </summary>
        private int _ticketRequests;

        public ActivateStartControl()
        {
            _mws = MainWindow.Instance();
            _ticketRequests = 0;

            DataContext = ActivateViewModel.Instance;
            InitializeComponent();

            // Suggestions are matched only on the part of the typed text before '#', see Filter.
            Box_Ticket.Filter = Filter;
            // Choosing a ProductKeyLine suggestion copies its text into the view model's TicketId.
            Box_Ticket.NewText = (cl) =>
            {
                var kl = cl as ProductKeyLine;
                if (kl != null)
                {
                    ActivateViewModel.Instance.TicketId = kl.text;
                }
            };

            checkTicketTimer = new DispatcherTimer();
            checkTicketTimer.Interval = TimeSpan.FromSeconds(2);
            checkTicketTimer.Tick += checkTicketTimer_Tick;
            if (checkTicketTimer.IsEnabled)
            {
                checkTicketTimer.Stop();
            }

            // The link button is shown only inside a SetupActivateWindow; with no main window yet,
            // the XAML visibility stays.
            if (System.Windows.Application.Current.MainWindow != null)
            {
                if (System.Windows.Application.Current.MainWindow is SetupActivateWindow)
                {
                    _btnLink.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    _btnLink.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The timer is stopped first so that a slow check cannot overlap the next tick, and it
        /// restarts only when the check returns Retry, so an Ok or Abort result ends the
        /// repetition.
        /// </summary>
        private async void checkTicketTimer_Tick(object sender, EventArgs e)
        {
            checkTicketTimer.Stop();
            // Example: after CheckTicketRepeat(true) the counter runs 5, 4, 3, 2, 1, 0, and then
            // the repeat is reset, though the check below still runs on that tick.
            if (checkTicketTimerCounter > 0)
                checkTicketTimerCounter--;
            else
                CheckTicketRepeat(false);
            AutoComplete.AutoCompleteTextBox mtb = Box_Ticket;
            if (mtb == null)
                return;

            AbortOkRetry result = await CheckTicket(mtb.Text, false);
            if (result == AbortOkRetry.Retry)
                checkTicketTimer.Start();
        }

        #region Control and Box events
        // Continue to repeat the last check
        //
        // Restart/Reset the counter to the default or disable all
        public void CheckTicketRepeat(bool b)
        {
            if (b)
            {
                checkTicketTimerCounter = 5;
                checkTicketTimer.Start();
            }
            else
            {
                checkTicketTimerCounter = 0;
                checkTicketTimer.Stop();
            }
        }
        private object _ticketRequestsLock = new object();
        private long inCheckTicket = 0;
        public bool IsBusy => _ticketRequests > 0;
        /// <summary>
        /// Returns Abort at once when another check holds the flag; otherwise returns Ok unless a
        /// confirm step set a different result. Text that is null or not exactly 31 characters
        /// throws ArgumentException, and the flag is still cleared in finally.
        /// </summary>
        private async Task<AbortOkRetry> CheckTicket(string ticketText, bool bForceAfc=false, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            AbortOkRetry resultValue = AbortOkRetry.Ok;
            // Atomically moves the flag from 0 to 1; only the caller that wins this swap enters,
            // and every other caller gets Abort.
            if (Interlocked.CompareExchange(ref inCheckTicket, 1, 0) == 0)
            {
                try
                {
                    if (ticketText == null || 31 != ticketText.Length)
                        throw new ArgumentException("ticketText");

                    if (_ticketRequests == 0)
                        IsWaitingControl.Visibility = Visibility.Visible;
                    _ticketRequests++;

                    CancellationToken ct = default(CancellationToken);
                    ITicket t = null;
                    Int32 confirmCount = 0;
                    String currentTicket = ticketText;
                    // The loop body runs once, unless a confirm returns Retry, which raises
                    // confirmCount and goes round again.
                    while (true)
                    {
                        // The wait grows by 3 seconds per retry: 0 s on the first pass, 3 s after
                        // one Retry, 27 s after nine.
                        await Task.Delay(3 * confirmCount * 1000);
                        var ticketer = Task.Run(() => LicenseCentral.Instance.GetTicket(ticketText));
                        var clioer = Task.Run(() => ClioReader.Instance.Get());
                        var query = Task.WhenAll(ticketer, clioer);
                        // Both fetches race a 30-second delay; the default token never cancels,
                        // and on timeout the fetch results are not read.
                        var task = await Task.WhenAny(query, Task.Delay(new TimeSpan(0, 0, 30), ct));
                        if (task == query)
                        {
                            t = ticketer.Result;
                            IEnumerable<Clio> clios = clioer.Result;
                            if (t.Valid)
                            {
                                LicenseCentral.Instance.SetDirty(t);
                                bool needAfc = false;

                                bool doContinue = false;
                                var atc = ClioOp.Analyse_Ticket_Clios(t, clios);
                                var ops = atc.Operations;

                                // Confirmation is tried only while confirmCount is 0 to 9; after
                                // ten retries the status branch below runs instead.
                                if ( ops.Confirm && confirmCount<10)
                                {
                                    // return license
                                    var lfc = ops.LicenseForConfirm.First();
                                    // A progress message is shown as the box's validation error
                                    // while confirming, and is cleared right after.
                                    DecorateTicket_withText(t.Id, Properties.Resources.ActivateConfirmExecute );
                                    // Confirms the first license that needs it, using its
                                    // container and the firm code of its first storability entry.
                                    resultValue = await Task.Run(() => t.ConfirmLicense(lfc.Container, lfc.StorabilityCmAct.First().FirmCode));
                                    UndecorateTicket();
                                    switch (resultValue)
                                    {
                                        case AbortOkRetry.Ok:
                                            // repeat load data 
                                            ThisEventArgs.Raise(this);
                                            break;
                                        case AbortOkRetry.Abort:
                                        default:
                                            // fetch operation failed
                                            MainWindow.Instance().ShowMessage_withCaption(t.ErrorText, Properties.Resources.ReturnFailed);
                                            ThisEventArgs.Raise(this);
                                            break;
                                        case AbortOkRetry.Retry: // License is not in cm-container but server hold, we should retry
                                            confirmCount++;
                                            doContinue = true;

                                            break;
                                    }
                                }
                                else
                                {
                                    // Only the first license's status is inspected, and only
                                    // Missing puts a message on the box.
                                    var first = t.LicenseInfo.First();
                                    switch (first.IsConfirmed)
                                    {
                                        case ConfirmCompletedStatus.Done:
                                            break;
                                        case ConfirmCompletedStatus.InProgress:
                                            break;
                                        case ConfirmCompletedStatus.NotForThisContainer:
                                            break;
                                        case ConfirmCompletedStatus.Missing:
                                            DecorateTicket_withText(t.Id, Properties.Resources.ActivateConfirmMissing);
                                            break;
                                    }
                                }

                                if (doContinue )
                                {
                                    continue;
                                }

                                ActivateViewModel.Instance.SetTicketIdComment_byTicket(t, clios);
                                // A new fetch control replaces the current one when none is shown,
                                // or when the shown one has a ticket and either bForceAfc is set
                                // or its id differs; a shown control with a null Ticket is kept.
                                ActivateFetchControl afc = forward.Content as ActivateFetchControl;
                                if (afc != null)
                                {
                                    if (afc.Ticket != null &&
                                        (bForceAfc ||
                                        afc.Ticket.Id != t.Id)
                                        )
                                    {
                                        needAfc = true;
                                    }
                                }
                                else
                                {
                                    needAfc = true;
                                }

                                if (needAfc)
                                {
                                    ActivateFetchControl uc = new ActivateFetchControl();
                                    uc.Clios_byTicket = clios;
                                    uc.Ticket = t;
                                    uc.TicketControl = this;
                                    forward.Content = uc;
                                }
                                // Writing into the matching containers runs on a worker thread; a
                                // true result refreshes the reader and raises the event so the
                                // data is reloaded.
                                var ticketWritten = await Task.Run(() => atc.WriteTicket_intoMatchingClios());
                                if (ticketWritten) // if write a new clio, raise event 
                                {
                                    ClioReader.Instance.FetchLastTimeOnce();
                                    ThisEventArgs.Raise(this, new EventArgs());
                                }
                            }
                            else
                            {
                                // For an invalid ticket the server's error text is shown on the
                                // box.
                                DecorateTicket_withText(t.Id, t.ErrorText);
                            }
                        }
                        else
                        {
                            // The timeout message is keyed by the checked text, so it shows only
                            // if the box still holds that text.
                            DecorateTicket_withText(ticketText, Properties.Resources.ServerTimeOut);
                        }

                        // exit loop
                        break;
                    }
                    _ticketRequests--;
                    if (_ticketRequests == 0)
                        IsWaitingControl.Visibility = Visibility.Collapsed;
                }
                finally
                {
                    // Clearing the flag lets the next text change or timer tick start a check.
                    inCheckTicket = 0;
                }
            }
            else
            {
                return AbortOkRetry.Abort;
            }
            return resultValue;
        }

        /// <summary>
        /// Removes any validation error that DecorateTicket_withText put on the box's Text binding.
        /// </summary>
        private void UndecorateTicket()
        {
            if (Box_Ticket == null)
                return;
            var mb = System.Windows.Data.BindingOperations.GetBindingExpressionBase(Box_Ticket, TextBox.TextProperty);
            Validation.ClearInvalid(mb);
        }

        /// <summary>
        /// Marks the box only while its text still equals id, so a result for earlier text does not
        /// flag a newer entry; the message becomes the error content of the validation error.
        /// </summary>
        private void DecorateTicket_withText(String id,String text)
        {
            if (id == Box_Ticket.Text)
            {
                var txb = System.Windows.Data.BindingOperations.GetBindingExpression(Box_Ticket, TextBox.TextProperty);
                var mb = System.Windows.Data.BindingOperations.GetBindingExpressionBase(Box_Ticket, TextBox.TextProperty);
                var ve = new ValidationError(new ExceptionValidationRule(), txb, text, null);
                Validation.MarkInvalid(mb, ve);
            }
        }

        /// <summary>
        /// An incomplete mask clears the error and the fetch control; a complete mask starts a
        /// check without awaiting it.
        /// </summary>
        private void Ticket_TextChanged(object sender, TextChangedEventArgs e)
        {
            MaskedTextBox mtb = sender as MaskedTextBox;
            if (mtb == null)
                return;
            if (!mtb.IsMaskCompleted)
            {
                UndecorateTicket();
                if (forward != null)
                {
                    forward.Content = null;
                }
            }
            else
            {
                CheckTicket(mtb.Text).ContinueWith(
                    (Task<AbortOkRetry> t) =>
                    {
                    },
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }
        #endregion

        /// <summary>
        /// Opens the license web page with the system's default handler.
        /// </summary>
        private void OnHyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://connect.vendor.example/license"));
        }
        /// <summary>
        /// Example: for the text "ABC#12", lines whose text starts with "ABC" match, ignoring case;
        /// text without '#', or starting with '#', matches nothing.
        /// </summary>
        private bool Filter(System.Object obj, string text)
        {
            var kl = obj as ProductKeyLine;
            if (kl != null )
            {
                if (text.Length > 0)
                {
                    var pos = text.IndexOf('#');
                    if (pos > 0)
                    {
                        var pre = text.ToUpper().Substring(0,pos);
                        if (kl.text.ToUpper().StartsWith(pre))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Hooks shutdown so that the ticket id is saved, then restores the saved startup key
        /// unless a DataFlip entry already has that product key.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
            String v = IO.Instance.StartupProductKey;
            if (string.IsNullOrEmpty(v) == false)
            {
                ObservableCollection<Flip> observableCollection = ActivateViewModel.Instance.DataFlip;
                if (observableCollection.Any((Flip f) => f.model.ProductKey == v) == false)
                {
                    ActivateViewModel.Instance.TicketId = v;
                }
            }
        }

        /// <summary>
        /// Saves the current TicketId so that the next UserControl_Loaded can restore it.
        /// </summary>
        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            IO.Instance.StartupProductKey = ActivateViewModel.Instance.TicketId;
        }
    }
}
