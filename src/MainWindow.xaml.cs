/*
 * Hosts the application's screens, listed on one side with the chosen one beside them. Behind
 * IMainWindowServable it also serves the rest of the program with messages, button dialogs, modal
 * dialogs, the busy indicator and status text. On load it hands itself, the ticket operations and
 * ActivateViewModel to UpdateModel and starts the first licence read. Closing is held back once so
 * the deferred licence update can finish first. All dialogs are built in code through NewDialog.
 */
using Lic3Conf.Helper;
using Lic3Conf.Interfaces;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Screen = Lic3Lib.IO.Lic3ConfScreen;

namespace Lic3Conf
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: the screens listed on one side, the chosen one beside
    /// them.
    /// </summary>
    public partial class MainWindow : Window, IMainWindowServable
    {
        private bool closeChecked;
        private Popup popup;

        public static IMainWindowServable Instance()
        {
            // Null when there is no application, no main window, or one of another type.
            return Application.Current?.MainWindow as IMainWindowServable;
        }

        /// <summary>
        /// The usual screen set; the protected constructor takes any other.
        /// </summary>
        public MainWindow() : this(Screen.Activate, Screen.Licenses, Screen.ReturnUpdate)
        {
        }

        protected MainWindow(params Screen[] screens)
        {
            InitializeComponent();
            HelpProvider.SetString(this, Title);
            // The info area is hidden when there is no info message.
            if (string.IsNullOrEmpty(App.infoMessage)) _info.Visibility = Visibility.Collapsed;
            _units.ItemsSource = screens.Select(NewUnit).ToList();
            _units.SelectedIndex = 0;
            // With a single screen the list of screens is hidden.
            if (screens.Length == 1) _units.Visibility = Visibility.Collapsed;
            switch (App.CallMode)
            {
                case App.CallModes.ByDormerioSelectLicense: _close.Content = Properties.Resources.Main_ContinueDormerio; break;
                case App.CallModes.ByBridge: _close.Content = Properties.Resources.Main_ContinueDormerioBridge; break;
                default: _close.Content = Properties.Resources.Main_Close; break;
            }
        }

        private static ApplicationUnit NewUnit(Screen screen)
        {
            switch (screen)
            {
                case Screen.Activate: return new ApplicationUnit { Id = screen, Name = Properties.Resources.MainAction1, Content = new ActivateStartControl() };
                case Screen.Licenses: return new ApplicationUnit { Id = screen, Name = Properties.Resources.MainAction2, Content = new Viewer() };
                // Every screen other than Activate and Licenses gets the return screen.
                default: return new ApplicationUnit { Id = screen, Name = Properties.Resources.MainAction3, Content = new LicenseReturnControl() };
            }
        }

        public int HelpId
        {
            get
            {
                ApplicationUnit unit = _units.SelectedItem as ApplicationUnit;
                // The numeric value of the chosen screen, or -1 when none is chosen.
                return unit == null ? -1 : (int)unit.Id;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // UpdateModel is wired before the first read, with ActivateViewModel as its source of
            // flips.
            UpdateModel.Instance.MainWindowServable = this;
            UpdateModel.Instance.TicketOperations = new TicketOperationsWithUI();
            UpdateModel.Instance.AccessFlips = ActivateViewModel.Instance;
            ActivateViewModel.Instance.Read();
        }

        /// <summary>
        /// The first close waits for the deferred licence update, which closes the window then.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (closeChecked) return;
            closeChecked = true;
            // The first close is cancelled; closeChecked lets the next one through.
            e.Cancel = true;
            // The callback posts Close to the dispatcher instead of calling it, since WPF refuses
            // Close while a Closing handler runs and the callback may also come from another
            // thread.
            UpdateModel.Instance.PerformLicenseUpdate_executeDeferred(() => Dispatcher.BeginInvoke(new Action(Close)));
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Moves the open popup along with the window.
        /// </summary>
        public void Window_LocationChanged(object sender, EventArgs e)
        {
            // A popup passed as sender is remembered; calls from the window then move that popup.
            popup = sender as Popup ?? popup;
            if (popup == null || !popup.IsOpen) return;
            double offset = popup.HorizontalOffset;
            // Changing the offset and setting it back makes WPF place the popup again beside the
            // moved window.
            popup.HorizontalOffset = offset + 1;
            popup.HorizontalOffset = offset;
        }

        public bool SaveServers(bool bUseWibuServers, string customServers)
        {
            try
            {
                // Any failure to store the servers is reported as false instead of thrown.
                Lic3Lib.IO.Instance.SetServers(bUseWibuServers, customServers);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void SetSpinningState(bool onoff)
        {
            _waiting.Visibility = onoff ? Visibility.Visible : Visibility.Collapsed;
            App.WaitCursor(onoff);
        }

        public void ShowMessage_withCaption(string text, string caption)
        {
            MessageBox.Show(text, caption);
        }

        public void ShowMessageBoxParameter(MessageBoxParameter mbp)
        {
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            Window dialog = NewDialog(mbp.Caption, new TextBlock { Text = mbp.Text, Margin = new Thickness(10), TextWrapping = TextWrapping.Wrap, MaxWidth = 500 }, buttons);
            // Each pass has its own text, so every button's handler hands its own caption to
            // ButtonFunc.
            for (int i = 0; i < mbp.Button.Length; i++)
            {
                string text = mbp.Button[i];
                Button button = new Button { Content = text, Margin = new Thickness(5), MinWidth = 80 };
                button.Click += async (s, e) =>
                {
                    // The box closes first; a non-null result of ButtonFunc opens the next box, so
                    // steps can chain.
                    dialog.Close();
                    MessageBoxParameter next = await mbp.ButtonFunc(text);
                    if (next != null) ShowMessageBoxParameter(next);
                };
                buttons.Children.Add(button);
            }
            // Blocks until a button or the title bar closes the box.
            dialog.ShowDialog();
        }

        public void ShowModalDialog(IModalUserControl uc, Action callback, string closeText = "")
        {
            Button close = new Button { Content = string.IsNullOrEmpty(closeText) ? Properties.Resources.ModalDone : closeText, Margin = new Thickness(5), MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right };
            Window dialog = NewDialog(App.appName, uc.MyControl, close);
            close.Click += (s, e) => dialog.Close();
            // Lets the hosted control close the dialog itself; cleared when ShowDialog returns,
            // and the callback runs only after that.
            uc.CloseWindow = dialog.Close;
            dialog.ShowDialog();
            uc.CloseWindow = null;
            callback?.Invoke();
        }

        private Window NewDialog(string caption, UIElement content, UIElement bottom)
        {
            DockPanel panel = new DockPanel { Margin = new Thickness(5) };
            // The bottom part is docked first so the content, added last, fills the rest.
            DockPanel.SetDock(bottom, Dock.Bottom);
            panel.Children.Add(bottom);
            panel.Children.Add(content);
            // Owner is set only once this window is loaded, since WPF rejects an owner that has
            // not been shown.
            return new Window
            {
                Title = caption,
                Content = panel,
                Owner = IsLoaded ? this : null,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
        }

        public void SetOperationMessage(string text)
        {
            _status.Text = text;
        }

        public void ShowAdminDialog()
        {
            ShowMessageBoxParameter(new MessageBoxParameter
            {
                Caption = Properties.Resources.AdminCaption,
                Text = Properties.Resources.AdminTextRestart,
                Button = new TWithIndex<string>(new string[] { Properties.Resources.AdminActionQuit, Properties.Resources.AdminActionRestart }),
                ButtonFunc = (text) =>
                {
                    // Both answers shut the application down, and Restart first starts it again
                    // through RestartWithUAC; null ends the chain of boxes.
                    if (text == Properties.Resources.AdminActionRestart) App.RestartWithUAC();
                    Application.Current.Shutdown();
                    return Task.FromResult<MessageBoxParameter>(null);
                },
            });
        }
    }
}
