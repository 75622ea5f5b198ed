using System;
using System.Linq;
using System.Threading;
using System.Reactive.Linq;
using MobileTimesheet.Controls.ViewCells;
using MobileTimesheet.Converters;
using MobileTimesheet.Models.Enums;
using MobileTimesheet.Modules.Calendars;
using MobileTimesheet.Modules.Profiles;
using MobileTimesheet.Modules.Timesheets;
using Xamarin.Forms;
using Xunit;

namespace MobileTimesheet.Tests
{
    public class MyTimesheetsTests : AppTest
    {
        [Fact]
        public void TheFourTabsListByStatusWithinTheDates()
        {
            // E1002's history on the server: submitted 3, approved 4 and cancelled 5 days ago.
            SignIn("E1002", "password2");
            Draft(DateTime.Today);
            Tab(1);
            var mine = ViewModel<MyTimesheetsViewModel>();

            Assert.Equal(DateTime.Today, Assert.Single(mine.Timesheets).Timesheet.TimesheetDate);
            foreach (var (tab, daysAgo) in new[] { (MyTimesheetTab.Confirmed, 3), (MyTimesheetTab.Approved, 4), (MyTimesheetTab.Cancelled, 5) })
            {
                Run(mine.ChangeTab, tab);
                Assert.Equal(DateTime.Today.AddDays(-daysAgo), Assert.Single(mine.Timesheets).Timesheet.TimesheetDate);
            }

            Run(mine.ChangeTab, MyTimesheetTab.Draft);
            Do(() => Find<DatePicker>("DatePickerFrom").Date = DateTime.Today.AddDays(1));
            Reloaded();
            Assert.Empty(mine.Timesheets);
        }

        [Fact]
        public void ADraftOpensToEditAndASubmittedDayToItsDetail()
        {
            SignIn("E1002", "password2");
            Draft(DateTime.Today);
            Tab(1);
            var mine = ViewModel<MyTimesheetsViewModel>();

            Do(() => mine.SelectedTimesheet = mine.Timesheets[0]);
            UntilShown<AddTimesheetPage>();
            Assert.True(ViewModel<AddTimesheetViewModel>().IsInEditMode);
            Do(() => Current.SendBackButtonPressed());
            UntilShown<MyTimesheetsPage>();
            Reloaded();

            Run(mine.ChangeTab, MyTimesheetTab.Confirmed);
            Do(() => mine.SelectedTimesheet = mine.Timesheets[0]);
            UntilShown<DetailTimesheetPage>();
        }

        [Fact]
        public void EditModeFillsTheFormSavesAndDeletes()
        {
            SignIn();
            Draft(DateTime.Today, 9, 18);
            Tab(1);
            Do(() => ViewModel<MyTimesheetsViewModel>().SelectedTimesheet = ViewModel<MyTimesheetsViewModel>().Timesheets[0]);
            UntilShown<AddTimesheetPage>();

            Assert.Equal("OFFSHORE PLATFORM A", On(() => ((MobileTimesheet.Models.Project)Find<Picker>("ProjectPicker").SelectedItem)?.Description));
            Assert.Equal("DAY", On(() => ((MobileTimesheet.Models.Shift)Find<Picker>("ShiftPicker").SelectedItem)?.Code));
            Assert.Equal(TimeSpan.FromHours(9), Find<TimePicker>("WorkedHoursFromTimePicker").Time);
            Assert.Equal("Farid Hassan", On(() => ((MobileTimesheet.Models.Supervisor)Find<Picker>("Approver1Picker").SelectedItem)?.Name));

            Pick("ProjectPicker", 1);
            Pick("ActivityPicker", 0);
            Tap("SaveButton");
            UntilShown<MyTimesheetsPage>();
            Reloaded();
            var saved = Timesheets.GetAllTimesheets().Wait().Single();
            Assert.Equal(("P200", TimeSpan.FromHours(9)), (saved.ProjectCode, saved.WorkedHoursFrom));

            Do(() => ViewModel<MyTimesheetsViewModel>().SelectedTimesheet = ViewModel<MyTimesheetsViewModel>().Timesheets[0]);
            UntilShown<AddTimesheetPage>();
            Tap("DeleteButton");
            Assert.Equal("Are you sure want to delete this timesheet?", Answer("yes"));
            UntilShown<MyTimesheetsPage>();
            Reloaded();
            Assert.Empty(Timesheets.GetAllTimesheets().Wait());
        }
    }

    public class SubmitTests : AppTest
    {
        [Fact]
        public void CheckedDraftsAreSubmittedAndAnOverlapKeepsItsDay()
        {
            SignIn();
            var today = DateTime.Today;
            // The server already holds a day that overlaps yesterday's draft.
            Timesheets.SubmitTimesheet(Draft(today.AddDays(-1), 6, 10)).Wait();
            Timesheets.DeleteTimesheets(Timesheets.GetAllTimesheets().Wait().Select(x => x.Id)).Wait();
            Draft(today.AddDays(-1), 9, 17);
            Draft(today);

            Tap("SubmitTimesheetButton");
            UntilShown<SubmitTimesheetsPage>();
            var submit = ViewModel<SubmitTimesheetsViewModel>();
            Assert.Equal(2, submit.Timesheets.Count);
            Run(submit.CheckAll);
            Assert.True(submit.Timesheets.All(x => x.IsChecked));

            Tap("SubmitButton");
            Until(() => false);
            Assert.Contains(today.AddDays(-1).ToString("yyyyMMdd") + " : Exists overlapped", Answer("ok"));
            Until(() => submit.Timesheets.Count == 1);
            Assert.Equal(today.AddDays(-1), Assert.Single(submit.Timesheets).Timesheet.TimesheetDate);
            Assert.Equal(today.AddDays(-1), Timesheets.GetMyDraftTimesheets().Wait().Single().TimesheetDate);
        }
    }

    public class DetailAndCopyTests : AppTest
    {
        /// <summary>Two submitted days, served back by the server.</summary>
        private void SubmittedDays()
        {
            SignIn();
            Timesheets.SubmitTimesheets(new[] { Draft(DateTime.Today.AddDays(-2)), Draft(DateTime.Today.AddDays(-1)) }).Wait();
            Timesheets.DeleteTimesheets(Timesheets.GetAllTimesheets().Wait().Select(x => x.Id)).Wait();
            Timesheets.RefreshTimesheets().Wait();
            Tab(1);
            var mine = ViewModel<MyTimesheetsViewModel>();
            Run(mine.ChangeTab, MyTimesheetTab.Confirmed);
            Do(() => mine.SelectedTimesheet = mine.Timesheets[0]);
            UntilShown<DetailTimesheetPage>();
        }

        [Fact]
        public void CancelNeedsARemarkAndReachesTheServer()
        {
            SubmittedDays();
            Assert.Equal(DateTime.Today.AddDays(-2).ToString("dd MMMM yyyy", System.Globalization.CultureInfo.InvariantCulture), Find<Label>("DateLabel").Text);
            Assert.Equal("Farid Hassan", Find<Label>("Approver1Label").Text);

            Tap("CancelButton");
            Assert.Equal("Cancel Remark?", Answer(" "));
            Assert.Equal("Cancel Remark is required", Answer("ok"));

            Tap("CancelButton");
            Answer("wrong day");
            UntilShown<MyTimesheetsPage>();
            var refreshed = Timesheets.RefreshTimesheets().Wait().First();
            Assert.Equal((true, "wrong day"), (refreshed.IsAlreadyRequestToCancel, refreshed.CancelRemark));
        }

        [Fact]
        public void NextAndPrevStepThroughTheDays()
        {
            SubmittedDays();
            Assert.False(Find<Button>("PrevButton").IsEnabled);
            Tap("NextButton");
            Until(() => Find<Label>("DateLabel")?.Text?.StartsWith(DateTime.Today.AddDays(-1).ToString("dd ")) == true);
            Assert.False(Find<Button>("NextButton").IsEnabled);
            Tap("PrevButton");
            Until(() => Find<Label>("DateLabel")?.Text?.StartsWith(DateTime.Today.AddDays(-2).ToString("dd ")) == true);
            Assert.True(Find<Button>("NextButton").IsEnabled);
        }

        [Fact]
        public void CopyMakesADraftADayAndRefusesAReversedRange()
        {
            SubmittedDays();
            Tap("CopyButton");
            UntilShown<CopyTimesheetPage>();
            var copy = ViewModel<CopyTimesheetViewModel>();

            Do(() => { copy.CopyDateFrom = DateTime.Today; copy.CopyDateTo = DateTime.Today.AddDays(-1); });
            Run(copy.Save);
            Assert.Equal("Copy To value must be earlier than or equals to Until value", Answer("ok"));

            Do(() => { copy.CopyDateFrom = DateTime.Today.AddDays(-1); copy.CopyDateTo = DateTime.Today; });
            Run(copy.Save);
            UntilShown<MyTimesheetsPage>();
            Reloaded();
            var drafts = Timesheets.GetMyDraftTimesheets().Wait().Select(x => x.TimesheetDate).OrderBy(x => x);
            Assert.Equal(new[] { DateTime.Today.AddDays(-1), DateTime.Today }, drafts);
        }
    }

    public class ProfileTests : AppTest
    {
        [Fact]
        public void ProfileShowsFourRowsRefreshesAndLogsOut()
        {
            SignIn();
            Tab(2);
            var rows = ViewModel<ProfileViewModel>().Menus.Select(x => (x.Title, x.Value));
            Assert.Equal(new[] { ("Name", "Aisyah Rahman"), ("Employee No", "E1001"), ("Position", "Technician"), ("Department", "Operations") }, rows);
            Assert.Equal(4, On(() => Find<StackLayout>("ProfileCollectionView").Children.Count));

            Timesheets.SubmitTimesheet(Draft(DateTime.Today)).Wait();
            Tap("DownloadSetupButton");
            Until(() => !ViewModel<ProfileViewModel>().IsRefreshing);
            Assert.Equal(TimesheetStatus.Submitted, Timesheets.GetAllTimesheets().Wait().Single(x => x.Pk != null).Status);

            Tap("LogoutButton");
            Assert.Equal("Are you sure want to log out?", Answer("yes"));
            UntilShown<LoginPage>();
        }
    }

    public class ConverterTests
    {
        [Fact]
        public void ConvertersTurnValuesIntoDisplayText()
        {
            Assert.True(new EnumerableObjectToDescriptionConverter().TryConvert(new object[] { TimesheetStatus.CancellationRequested, 5, null, new object() }, typeof(object), null, out var descriptions));
            Assert.Equal(new[] { "Cancellation Requested", "5" }, descriptions);
            Assert.True(new EnumerableObjectsToUpperStringConverter().TryConvert(new[] { "day", "Night" }, typeof(object), null, out var upper));
            Assert.Equal(new[] { "DAY", "NIGHT" }, upper);
            Assert.True(new ToUpperConverter().TryConvert("sepat", typeof(string), null, out var text));
            Assert.Equal("SEPAT", text);
            Assert.False(new ToUpperConverter().TryConvert(null, typeof(string), null, out _));
        }
    }
}
