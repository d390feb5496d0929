/*
 * Checks how BorrowItem turns a stored borrow period into a time span from a start moment, turns a
 * picked last day back into its stored form, and names periods for display. Periods without a
 * suffix count whole days including today. "_m" counts minutes, and "_r" runs to the end of the
 * day or of the week, which depends on the first day of the week that WeekStartsOn sets in the
 * thread culture.
 */
using System;
using System.Globalization;
using System.Threading;
using Lic3Conf.Properties;
using Xunit;

namespace Lic3Conf.Tests
{
    public class BorrowItemTests
    {
        /// <summary>
        /// Wednesday, 10:00.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2026, 12, 16, 10, 0, 0);

        private static void WeekStartsOn(DayOfWeek day)
        {
            // A clone of the invariant culture, since the invariant one is read-only.
            CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.DateTimeFormat.FirstDayOfWeek = day;
            Thread.CurrentThread.CurrentCulture = culture;
        }

        [Fact]
        public void BorrowPeriodRunsToTheEndOfItsLastDay()
        {
            // Three days from Wednesday 10:00 end at Saturday 00:00, 2 days and 14 hours later.
            Assert.Equal(new TimeSpan(2, 14, 0, 0), BorrowItem.GetTimeSpan("3", Start));
        }

        [Fact]
        public void MinutesAndRoundedPeriods()
        {
            WeekStartsOn(DayOfWeek.Monday);
            Assert.Equal(TimeSpan.FromMinutes(30), BorrowItem.GetTimeSpan("30_m", Start));
            Assert.Equal(TimeSpan.FromHours(14), BorrowItem.GetTimeSpan("1_r", Start));
            // With Monday as first day, this runs from Wednesday 10:00 to the next Monday 00:00.
            Assert.Equal(new TimeSpan(4, 14, 0, 0), BorrowItem.GetTimeSpan("7_r", Start));
            // On the week's first day the period runs to the start of the next week.
            Assert.Equal(new TimeSpan(6, 14, 0, 0), BorrowItem.GetTimeSpan("7_r", Start.AddDays(-2)));
        }

        [Theory]
        [InlineData("")]
        [InlineData("abc")]
        [InlineData("5_r")]
        public void UnreadablePeriodFallsBackToOneDay(string ioText)
        {
            // Empty text, text that is no period and "5_r" all yield one day.
            Assert.Equal(TimeSpan.FromDays(1), BorrowItem.GetTimeSpan(ioText, Start));
        }

        [Fact]
        public void PickedLastDayGivesItsStoredForm()
        {
            // The week starts four days from today, so today plus three is the week's last day and
            // gives "7_r".
            WeekStartsOn(DateTime.Today.AddDays(4).DayOfWeek);
            Assert.Equal("1_r", BorrowItem.GetIOText(DateTime.Today));
            Assert.Equal("2", BorrowItem.GetIOText(DateTime.Today.AddDays(1)));
            Assert.Equal("7_r", BorrowItem.GetIOText(DateTime.Today.AddDays(3)));
            Assert.Equal("10", BorrowItem.GetIOText(DateTime.Today.AddDays(9)));
        }

        [Fact]
        public void DisplayTextComesFromTheResources()
        {
            Assert.Equal(Resources.BorrowTime_3, BorrowItem.GetDisplayText(Resources.BorrowTimeValue_3));
            // "0" is shown like "1_r".
            Assert.Equal(BorrowItem.GetDisplayText("1_r"), BorrowItem.GetDisplayText("0"));
            Assert.Equal("12 " + Resources.BorrowDays, BorrowItem.GetDisplayText("12"));
            Assert.Equal(string.Empty, BorrowItem.GetDisplayText(string.Empty));
        }
    }
}
