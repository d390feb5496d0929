using Lic3Conf.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Lic3Conf
{
    /// <summary>
    /// Interaction logic for viewer.xaml
    /// </summary>
    public partial class Viewer : UserControl
    {
        private ListBox selectedList;
        private Flip selected { get { return selectedList?.SelectedItem as Flip; } }

        /// <summary>
        /// InitializeComponent loads viewer.xaml; named XAML elements are null before this call.
        /// </summary>
        public Viewer()
        {
            InitializeComponent();
            _calendar.BlackoutDates.AddDatesInPast();
            // A read builds new lists, in which nothing is selected.
            ActivateViewModel.Instance.ReadCompleted += (s, e) => selectedList = null;
        }

        /// <summary>
        /// The days the calendar marks: the last day of every borrow period.
        /// </summary>
        public IEnumerable<DateTime> LastDaysOfBorrow
        {
            get { return ActivateViewModel.Instance.BorrowItems.Select(b => b.GetLastDayOfBorrow()).ToList(); }
        }

        /// <summary>
        /// Each server group has its own list; a row selected in one clears the selection of the
        /// list before, so at most one row shows selected.
        /// </summary>
        private void License_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0) return;
            if (selectedList != null && selectedList != sender) selectedList.SelectedItem = null;
            selectedList = (ListBox)sender;
        }

        private void Favourite_Click(object sender, RoutedEventArgs e)
        {
            ((Flip)((FrameworkElement)sender).DataContext).FavouriteState = 100;
        }

        private void Reject_Click(object sender, RoutedEventArgs e)
        {
            ((Flip)((FrameworkElement)sender).DataContext).FavouriteState = -100;
        }

        /// <summary>
        /// A picked day becomes the borrow period that ends on it.
        /// </summary>
        private void Calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_calendar.SelectedDate == null) return;
            string ioText = BorrowItem.GetIOText(_calendar.SelectedDate.Value);
            BorrowItem item = ActivateViewModel.Instance.BorrowItems.FirstOrDefault(b => b.IOText == ioText);
            if (item == null)
            {
                item = new BorrowItem { IOText = ioText };
                ActivateViewModel.Instance.BorrowItems.Add(item);
            }
            _borrowTime.SelectedItem = item;
        }

        /// <summary>
        /// The calendar keeps the mouse captured after a click on a day; it is released here, so
        /// that the next click elsewhere is not spent on ending the capture.
        /// </summary>
        private void Calendar_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.Captured is CalendarItem) Mouse.Capture(null);
        }

        private void Borrow_Click(object sender, RoutedEventArgs e)
        {
            BorrowItem item = _borrowTime.SelectedItem as BorrowItem;
            if (selected == null || item == null || !selected.CanBorrow) return;
            string errorText = selected.DoBorrowFetch_inDays(BorrowItem.GetTimeSpan(item.IOText, DateTime.Now));
            if (!string.IsNullOrEmpty(errorText))
                MainWindow.Instance().ShowMessage_withCaption(errorText, Properties.Resources.BorrowBorrowFailed);
            BaseEvent<EventArgs>.Raise(this, EventArgs.Empty);
        }

        private void BorrowReturn_Click(object sender, RoutedEventArgs e)
        {
            if (selected == null || !selected.CanBorrowReturn) return;
            try
            {
                selected.DoBorrowReturn();
            }
            catch (Exception ex)
            {
                MainWindow.Instance().ShowMessage_withCaption(ex.Message, Properties.Resources.BorrowReturnFailed);
            }
            BaseEvent<EventArgs>.Raise(this, EventArgs.Empty);
        }
    }
}
