/*
 * Walks the signed-in app through its list, submit, detail, copy and profile screens the way a
 * user does: by taps, picks, dialog answers and view model commands. It then checks both what is
 * shown and what the timesheet service stores locally or on the server. Tests seed data with Draft
 * and with the service itself, then rely on AppTest's waits (UntilShown, Until, Reloaded) so that
 * network work and the list reload finish before asserting. The converter and merge checks need no
 * app and call the code directly.
 */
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
            // Today's local draft is expected as the only entry on the Draft tab, which is the tab
            // shown first.
            Draft(DateTime.Today);
            Tab(1);
            var mine = ViewModel<MyTimesheetsViewModel>();

            Assert.Equal(DateTime.Today, Assert.Single(mine.Timesheets).Timesheet.TimesheetDate);
            // Each status tab should hold exactly one server day of that status, at its days-ago
            // offset.
            foreach (var (tab, daysAgo) in new[] { (MyTimesheetTab.Confirmed, 3), (MyTimesheetTab.Approved, 4), (MyTimesheetTab.Cancelled, 5) })
            {
                Run(mine.ChangeTab, tab);
                Assert.Equal(DateTime.Today.AddDays(-daysAgo), Assert.Single(mine.Timesheets).Timesheet.TimesheetDate);
            }

            // A day sent from elsewhere is listed once a date change has refreshed from the server;
            // the spinner is changed on the main thread only.
            new MobileTimesheet.Services.Timesheet.LocalTimesheetService().SubmitTimesheet(ModelTests.Day(DateTime.Today.AddDays(-1), 8, 17)).Wait();
            var offMain = 0;
            // Counts IsRefreshing changes raised off the main thread; the count must stay zero.
            mine.PropertyChanged += (_, e) => offMain += e.PropertyName == nameof(mine.IsRefreshing) && !Xamarin.Forms.Platform.Android.MainLoop.IsMainThread ? 1 : 0;
            Run(mine.ChangeTab, MyTimesheetTab.Confirmed);
            // Moving the from-date triggers a refresh, and Reloaded then waits for it and for the
            // lists reloaded after it.
            Do(() => Find<DatePicker>("DatePickerFrom").Date = DateTime.Today.AddDays(-1));
            Reloaded();
            Assert.Equal(DateTime.Today.AddDays(-1), Assert.Single(mine.Timesheets).Timesheet.TimesheetDate);
            Assert.Equal(0, offMain);

            Run(mine.ChangeTab, MyTimesheetTab.Draft);
            // A from-date of tomorrow excludes today's draft, so the Draft tab empties.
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

            // Selecting an entry navigates by its status, and a draft opens the add page in edit
            // mode.
            Do(() => mine.SelectedTimesheet = mine.Timesheets[0]);
            UntilShown<AddTimesheetPage>();
            Assert.True(ViewModel<AddTimesheetViewModel>().IsInEditMode);
            // Coming back makes My Timesheets appear again, which starts another refresh, and
            // Reloaded waits that out before the next tab switch.
            Do(() => Current.SendBackButtonPressed());
            UntilShown<MyTimesheetsPage>();
            Reloaded();

            // E1002's server day from three days ago is the Confirmed entry, and selecting it
            // opens the detail page.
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

            // The edit form is filled from the stored draft: project description, shift code,
            // start time and the supervisor for its approver post.
            Assert.Equal("OFFSHORE PLATFORM A", On(() => ((MobileTimesheet.Models.Project)Find<Picker>("ProjectPicker").SelectedItem)?.Description));
            Assert.Equal("DAY", On(() => ((MobileTimesheet.Models.Shift)Find<Picker>("ShiftPicker").SelectedItem)?.Code));
            Assert.Equal(TimeSpan.FromHours(9), Find<TimePicker>("WorkedHoursFromTimePicker").Time);
            Assert.Equal("Farid Hassan", On(() => ((MobileTimesheet.Models.Supervisor)Find<Picker>("Approver1Picker").SelectedItem)?.Name));

            // Index 1 of the project picker is expected to be P200, and the activity is chosen
            // after the project.
            Pick("ProjectPicker", 1);
            Pick("ActivityPicker", 0);
            Tap("SaveButton");
            UntilShown<MyTimesheetsPage>();
            Reloaded();
            // Single shows that the save updated the draft in place instead of adding a second
            // one, keeping the original 9:00 start.
            var saved = Timesheets.GetAllTimesheets().Wait().Single();
            Assert.Equal(("P200", TimeSpan.FromHours(9)), (saved.ProjectCode, saved.WorkedHoursFrom));

            Do(() => ViewModel<MyTimesheetsViewModel>().SelectedTimesheet = ViewModel<MyTimesheetsViewModel>().Timesheets[0]);
            UntilShown<AddTimesheetPage>();
            Tap("DeleteButton");
            // Answer returns the confirmation text and accepts it with yes.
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
            // The server already holds a day that overlaps yesterday's morning draft, but not its
            // afternoon one.
            Timesheets.SubmitTimesheet(Draft(today.AddDays(-1), 6, 10)).Wait();
            // Dropping every local record leaves the 6-10 day only on the server, where it clashes
            // with the 9-12 draft below but not the 13-17 one.
            Timesheets.DeleteTimesheets(Timesheets.GetAllTimesheets().Wait().Select(x => x.Id)).Wait();
            Draft(today.AddDays(-1), 9, 12);
            Draft(today.AddDays(-1), 13, 17);
            Draft(today);

            Tap("SubmitTimesheetButton");
            UntilShown<SubmitTimesheetsPage>();
            var submit = ViewModel<SubmitTimesheetsViewModel>();
            // The three local drafts are offered for submission.
            Assert.Equal(3, submit.Timesheets.Count);
            Run(submit.CheckAll);
            Assert.True(submit.Timesheets.All(x => x.IsChecked));

            Tap("SubmitButton");
            // Until also stops once a dialog appears, so this waits for the overlap error, up to
            // the 20 s limit.
            Until(() => false);
            Assert.Contains(today.AddDays(-1).ToString("yyyyMMdd") + " : Exists overlapped", Answer("ok"));
            // After the alert the submitted drafts leave the list, and only the 9-12 draft that
            // the server refused remains.
            Until(() => submit.Timesheets.Count == 1);
            Assert.Equal(TimeSpan.FromHours(9), Assert.Single(submit.Timesheets).Timesheet.WorkedHoursFrom);
            // The refused draft stays stored locally as the only draft.
            Assert.Equal(today.AddDays(-1), Timesheets.GetMyDraftTimesheets().Wait().Single().TimesheetDate);
        }

        [Fact]
        public void ASubmitWhoseDraftsCannotBeMarkedShowsTheError()
        {
            SignIn();
            Draft(DateTime.Today);
            Tap("SubmitTimesheetButton");
            UntilShown<SubmitTimesheetsPage>();
            var submit = ViewModel<SubmitTimesheetsViewModel>();
            Run(submit.CheckAll);
            // The stored timesheets cannot be written any more.
            var name = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes("MY_TIMESHEET_KEY")));
            var stored = System.IO.Directory.GetFiles(Xamarin.Essentials.FileSystem.AppDataDirectory, name + ".json", System.IO.SearchOption.AllDirectories).Single();
            System.IO.File.Delete(stored);
            System.IO.Directory.CreateDirectory(stored);

            Tap("SubmitButton");
            // The failure must show an error dialog and must not leave the loading indicator on.
            Assert.NotNull(Answer("ok"));
            Assert.False(Acr.UserDialogs.DeviceDialogs.IsLoading);
        }
    }

    public class DetailAndCopyTests : AppTest
    {
        /// <summary>Two submitted days, served back by the server.</summary>
        private void SubmittedDays()
        {
            SignIn();
            // Both days are sent to the server, the local copies are deleted, and a refresh
            // fetches the server's versions, so the list shows only what the server returned.
            Timesheets.SubmitTimesheets(new[] { Draft(DateTime.Today.AddDays(-2)), Draft(DateTime.Today.AddDays(-1)) }).Wait();
            Timesheets.DeleteTimesheets(Timesheets.GetAllTimesheets().Wait().Select(x => x.Id)).Wait();
            Timesheets.RefreshTimesheets().Wait();
            Tab(1);
            var mine = ViewModel<MyTimesheetsViewModel>();
            Run(mine.ChangeTab, MyTimesheetTab.Confirmed);
            // The first Confirmed entry is the older day, as the date label check below expects.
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
            // A blank remark is given to the prompt, and it must be refused with the
            // required-remark alert.
            Assert.Equal("Cancel Remark?", Answer(" "));
            Assert.Equal("Cancel Remark is required", Answer("ok"));

            Tap("CancelButton");
            Answer("wrong day");
            UntilShown<MyTimesheetsPage>();
            // Refreshing from the server shows that the cancel request and its remark were stored
            // there.
            var refreshed = Timesheets.RefreshTimesheets().Wait().First();
            Assert.Equal((true, "wrong day"), (refreshed.IsAlreadyRequestToCancel, refreshed.CancelRemark));
        }

        [Fact]
        public void NextAndPrevStepThroughTheDays()
        {
            SubmittedDays();
            // On the older of the two days there is no previous one, so Prev starts disabled.
            Assert.False(Find<Button>("PrevButton").IsEnabled);
            Tap("NextButton");
            // Waits until the label starts with yesterday's day number.
            Until(() => Find<Label>("DateLabel")?.Text?.StartsWith(DateTime.Today.AddDays(-1).ToString("dd ")) == true);
            Assert.False(Find<Button>("NextButton").IsEnabled);
            Tap("PrevButton");
            Until(() => Find<Label>("DateLabel")?.Text?.StartsWith(DateTime.Today.AddDays(-2).ToString("dd ")) == true);
            Assert.True(Find<Button>("NextButton").IsEnabled);

            // The next day's attachments come from the server; a failure to fetch them is shown.
            Xamarin.Essentials.SecureStorage.SetAsync("URI_KEY", MobileTimesheet.Commons.Constants.BaseEndpoint = "http://127.0.0.1:1").Wait();
            Tap("NextButton");
            Assert.Contains("refused", Answer("ok"));
        }

        [Fact]
        public void CopyMakesADraftADayAndRefusesAReversedRange()
        {
            SubmittedDays();
            Tap("CopyButton");
            UntilShown<CopyTimesheetPage>();
            var copy = ViewModel<CopyTimesheetViewModel>();

            // A reversed range, from today back to yesterday.
            Do(() => { copy.CopyDateFrom = DateTime.Today; copy.CopyDateTo = DateTime.Today.AddDays(-1); });
            Run(copy.Save);
            Assert.Equal("Copy To value must be earlier than or equals to Until value", Answer("ok"));

            // A two-day range copies the submitted day into one draft per day, giving drafts for
            // yesterday and today.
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
            // The profile rows for E1001 come in this fixed order with these values.
            var rows = ViewModel<ProfileViewModel>().Menus.Select(x => (x.Title, x.Value));
            Assert.Equal(new[] { ("Name", "Aisyah Rahman"), ("Employee No", "E1001"), ("Position", "Technician"), ("Department", "Operations") }, rows);
            // The rows are also rendered, with one child of the named StackLayout per row.
            Assert.Equal(4, On(() => Find<StackLayout>("ProfileCollectionView").Children.Count));

            // Today's draft is sent to the server, then Download Setup refreshes the local store
            // from it.
            Timesheets.SubmitTimesheet(Draft(DateTime.Today)).Wait();
            Tap("DownloadSetupButton");
            Until(() => !ViewModel<ProfileViewModel>().IsRefreshing);
            // Exactly one stored timesheet carries a server key, and its status is Submitted.
            Assert.Equal(TimesheetStatus.Submitted, Timesheets.GetAllTimesheets().Wait().Single(x => x.Pk != null).Status);

            Tap("LogoutButton");
            Assert.Equal("Are you sure want to log out?", Answer("yes"));
            UntilShown<LoginPage>();
        }
    }

    public class CellTests : AppTest
    {
        [Fact]
        public void AReusedCellFollowsItsViewModelWithOneBinding()
        {
            Start();
            // Both cell types are checked the same way.
            foreach (var cell in On(() => new ReactiveUI.XamForms.ReactiveContentView<TimesheetViewModel>[] { new TimesheetViewCell(), new TimesheetHomeViewCell() }))
            {
                var models = Enumerable.Range(0, 3).Select(_ => new TimesheetViewModel(new MobileTimesheet.Models.Timesheet { Status = TimesheetStatus.Draft })).ToArray();
                var changes = 0;
                Do(() =>
                {
                    // Assigning three models in turn mimics a recycled cell, and the Source
                    // handler is attached only afterwards.
                    foreach (var model in models) cell.ViewModel = model;
                    cell.FindByName<Image>("TimesheetImage").PropertyChanged += (_, e) => changes += e.PropertyName == nameof(Image.Source) ? 1 : 0;
                    models[2].TimesheetStatus = TimesheetStatus.Approved;
                });
                // The current model's status change must reach the image exactly once.
                Assert.Equal(1, changes);
            }
        }
    }

    public class ConverterTests
    {
        [Fact]
        public void ConvertersTurnValuesIntoDisplayText()
        {
            // The null and the plain object give no description, so four inputs yield two strings.
            Assert.True(new EnumerableObjectToDescriptionConverter().TryConvert(new object[] { TimesheetStatus.CancellationRequested, 5, null, new object() }, typeof(object), null, out var descriptions));
            Assert.Equal(new[] { "Cancellation Requested", "5" }, descriptions);
            Assert.True(new EnumerableObjectsToUpperStringConverter().TryConvert(new[] { "day", "Night" }, typeof(object), null, out var upper));
            Assert.Equal(new[] { "DAY", "NIGHT" }, upper);
            Assert.True(new ToUpperConverter().TryConvert("sepat", typeof(string), null, out var text));
            Assert.Equal("SEPAT", text);
            // Null input makes the conversion report failure.
            Assert.False(new ToUpperConverter().TryConvert(null, typeof(string), null, out _));
        }

        [Fact]
        public void AMergedStreamEndsWhenBothSourcesHaveEnded()
        {
            var left = new System.Reactive.Subjects.Subject<int>();
            var right = new System.Reactive.Subjects.Subject<int>();
            var seen = new System.Collections.Generic.List<int>();
            var ended = false;
            MobileTimesheet.Extensions.ObservableExtension.Merge(left, right).Subscribe(seen.Add, () => ended = true);

            left.OnNext(1);
            left.OnCompleted();
            right.OnNext(2);
            // Completing one side alone must not end the merged stream.
            Assert.False(ended);
            right.OnCompleted();
            Assert.Equal(new[] { 1, 2 }, seen);
            // Items from both sides arrive in order, and completion comes only with the second
            // OnCompleted.
            Assert.True(ended);
        }
    }
}
