// Stand-in for Syncfusion's SfCalendar and its licensing. The licence check stays in force: no
// key is accepted, so the calendar works but carries the licence notice, as the real control does
// with a key it does not accept.
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static bool IsLicensed { get; private set; }

        /// <summary>
        /// No key is valid for this stand-in; the registration is refused.
        /// </summary>
        public static void RegisterLicense(string licenseKey)
        {
            IsLicensed = false;
        }
    }
}

namespace Syncfusion.SfCalendar.XForms
{
    public class CalendarInlineEvent
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Subject { get; set; }
        public Color Color { get; set; }
        public bool IsAllDay { get; set; }
    }

    public class CalendarEventCollection : ObservableCollection<CalendarInlineEvent>
    {
    }

    public class MonthChangedEventArgs : EventArgs
    {
        public DateTime CurrentValue { get; set; }
        public DateTime PreviousValue { get; set; }
    }

    public class MonthViewSettings
    {
        public Color AgendaSelectedDateColor { get; set; }
        public Color CurrentMonthBackgroundColor { get; set; }
        public Color DayHeaderBackgroundColor { get; set; }
        public Color HeaderBackgroundColor { get; set; }
        public Color PreviousMonthBackgroundColor { get; set; }
        public Color TodaySelectionBackgroundColor { get; set; }
        public string DayCellFontFamily { get; set; }
        public string DayHeaderFontFamily { get; set; }
        public string HeaderFontFamily { get; set; }
    }

    /// <summary>
    /// A month calendar: the month shown, the selected day and the events of the data source.
    /// </summary>
    public class SfCalendar : View
    {
        public const string UnlicensedNotice = "Syncfusion licence not valid: this calendar runs unlicensed.";

        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(CalendarEventCollection), typeof(SfCalendar));

        public static readonly BindableProperty SelectedDateProperty =
            BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(SfCalendar), null, BindingMode.TwoWay);

        public static readonly BindableProperty DisplayDateProperty =
            BindableProperty.Create(nameof(DisplayDate), typeof(DateTime), typeof(SfCalendar), DateTime.Today);

        public event EventHandler<MonthChangedEventArgs> MonthChanged;

        public CalendarEventCollection DataSource
        {
            get => (CalendarEventCollection)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public DateTime? SelectedDate
        {
            get => (DateTime?)GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }

        public DateTime DisplayDate
        {
            get => (DateTime)GetValue(DisplayDateProperty);
            set => SetValue(DisplayDateProperty, value);
        }

        public bool ShowInlineEvents { get; set; }

        public MonthViewSettings MonthViewSettings { get; set; } = new MonthViewSettings();

        /// <summary>
        /// The licence notice the calendar carries while no valid key is registered.
        /// </summary>
        public string LicenseNotice => Licensing.SyncfusionLicenseProvider.IsLicensed ? null : UnlicensedNotice;

        public void Forward() => MoveMonth(1);

        public void Backward() => MoveMonth(-1);

        private void MoveMonth(int months)
        {
            var previous = DisplayDate;
            DisplayDate = new DateTime(previous.Year, previous.Month, 1).AddMonths(months);
            MonthChanged?.Invoke(this, new MonthChangedEventArgs { PreviousValue = previous, CurrentValue = DisplayDate });
        }
    }
}
