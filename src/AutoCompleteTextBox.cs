/*
 * Shows a popup list under a masked text box while it has the keyboard focus, listing the
 * ItemsSource items that Filter accepts for the current text, and hands the picked item to
 * NewText. The list is recomputed when the text changes, when the box gains focus and when
 * ItemsSource is replaced. The popup is open exactly when that list is not empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace Lic3Conf.AutoComplete
{
    /// <summary>
    /// A masked text box that, while it has the focus, offers the items that pass Filter for its
    /// text in a popup list; picking one calls NewText with it.
    /// </summary>
    public class AutoCompleteTextBox : MaskedTextBox
    {
        /// <summary>
        /// Replacing the source refreshes the suggestions at once.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(AutoCompleteTextBox),
                new PropertyMetadata(null, (d, e) => ((AutoCompleteTextBox)d).ShowSuggestions()));

        private readonly ListBox list = new ListBox();
        private readonly Popup popup;

        public AutoCompleteTextBox()
        {
            // StaysOpen false lets a click outside the popup close it.
            popup = new Popup { Child = list, PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
            list.SelectionChanged += (s, e) =>
            {
                // Setting a new ItemsSource clears the selection and fires this with null, which
                // must not count as a pick.
                if (list.SelectedItem == null) return;
                // Closed before NewText, which may change the text and so compute the suggestions
                // again.
                popup.IsOpen = false;
                NewText?.Invoke(list.SelectedItem);
            };
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public Func<object, string, bool> Filter { get; set; }
        public Action<object> NewText { get; set; }

        private void ShowSuggestions()
        {
            // Without a source, a filter or the focus the list is empty, which closes the popup.
            List<object> items = (ItemsSource == null || Filter == null || !IsKeyboardFocusWithin) ? new List<object>() :
                ItemsSource.Cast<object>().Where(i => Filter(i, Text)).ToList();
            list.ItemsSource = items;
            popup.IsOpen = items.Count > 0;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            ShowSuggestions();
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            ShowSuggestions();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            DependencyObject next = e.NewFocus as DependencyObject;
            // Focus that moves into the list, as when an item is clicked, keeps the popup open so
            // the pick can go through.
            if (next == null || !list.IsAncestorOf(next)) popup.IsOpen = false;
        }
    }
}
