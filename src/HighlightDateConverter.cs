/*
 * Multi-value converter that returns "_" when the date in values[0] occurs in the date list in
 * values[1], and null otherwise; converting back yields an empty array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Lic3Conf
{
    public class HighlightDateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing date or list returns default, which for object is null.
            if (values[0] == null || values[1] == null)
                return default;

            DateTime localDate = (DateTime)values[0];
            IEnumerable<DateTime> highlightDates = values[1] as IEnumerable<DateTime>;
            if (highlightDates == null)
                return null;

            // Matching uses exact DateTime equality, so the time part must match too.
            foreach (var dateHighlight in highlightDates)
                if (dateHighlight == localDate)
                    return "_";

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[0];
        }
    }
}
