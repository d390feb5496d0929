/*
 * Modal control with a counter that rises by one every 100 ms from 0; once it exceeds 100, about
 * ten seconds in, it runs TimerReachedGoal, stops the timer and closes through CloseWindow.
 */
using Lic3Conf.Interfaces;
using Lic3Conf.Properties;
using System;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf;

namespace Lic3Conf
{
    /// <summary>
    /// Interaction logic for UpdateControl.xaml
    /// </summary>
    public partial class UpdateControl : UserControl, IModalUserControl
    {
        System.Windows.Threading.DispatcherTimer dispatcherTimer;
        double value;

        public UpdateControl()
        {
            InitializeComponent();
            value = 0; // number of bar that are actually visible
            countDownTimer.Value = value; // thing to display as number — shall start at zero to be invisible
            
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
        }

        public Action TimerReachedGoal { set; get; }
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            value++;
            countDownTimer.Value = value;
            // Without a CloseWindow action the timer is stopped, but this tick still finishes,
            // including the goal check below.
            if (CloseWindow == null)
                dispatcherTimer.Stop(); // no one here to count down
            // The goal action runs before CloseWindow, so a flag it sets is already in place when
            // the window closes.
            if (value > 100)
            {
                TimerReachedGoal?.Invoke();
                dispatcherTimer.Stop();
                CloseWindow?.Invoke();
            }
        }

        public Action CloseWindow { get; set; }
        public UserControl MyControl { get { return this; } }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The countdown starts only when the counter is visible; with a hidden counter the
            // timer stays idle and the dialog never closes itself.
            if (countDownTimer.Visibility == Visibility.Visible)
            {
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                dispatcherTimer.Start();
            }
        }
    }
}
