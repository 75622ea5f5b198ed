/*
 * Drives the running app through its pages to test adding, saving and submitting a timesheet for
 * today. Each test signs in, selects today on the calendar, and opens the add page from the home
 * tab. It then fills the pickers, taps buttons and answers dialogs, waiting for each page to show
 * before checking view models, the screen text, or what the server returns. One test covers
 * validation messages, one the overtime rows, and the others follow a draft back to the calendar
 * list, then through submission to the server and its detail page.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using MobileTimesheet.Models.Enums;
using System.Reactive;
using MobileTimesheet.Modules.Calendars;
using MobileTimesheet.Modules.Timesheets;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MobileTimesheet.Tests
{
    public class AddTimesheetTests : AppTest
    {
        /// <summary>Opens the add page from the home tab for today.</summary>
        private AddTimesheetViewModel OpenAddPage()
        {
            SignIn();
            Do(() => ViewModel<CalendarViewModel>().SelectedDate = DateTime.Today);
            Tap("AddTimesheetButton");
            UntilShown<AddTimesheetPage>();
            return ViewModel<AddTimesheetViewModel>();
        }

        /// <summary>Project P100, location SPT, activity A1, shift DAY (08:00 to 17:00), first approver.</summary>
        private static void FillForm(bool withApprover = true)
        {
            // Index 0 in each picker gives the values named in the summary above. The shift choice
            // also fills in the worked hours.
            Pick("ProjectPicker", 0);
            Pick("LocationPicker", 0);
            Pick("ActivityPicker", 0);
            Pick("ShiftPicker", 0);
            if (withApprover) Pick("Approver1Picker", 0);
        }

        [Fact]
        public void ADraftAddedFromHomeIsListedOnThatDay()
        {
            var add = OpenAddPage();
            Assert.Equal(DateTime.Today, add.SelectedDate);
            FillForm();
            // Choosing the day shift sets the worked-hours start to 08:00 without it being typed.
            Assert.Equal(new TimeSpan(8, 0, 0), Find<TimePicker>("WorkedHoursFromTimePicker").Time);

            Tap("SaveButton");
            UntilShown<CalendarPage>();
            Settled();

            // The chosen day's list shows again on return.
            var home = ViewModel<CalendarViewModel>();
            // Today gets a calendar event, and its list holds exactly the one saved day.
            Assert.Contains(home.CalendarEvents, e => e.StartTime == DateTime.Today);
            var day = Assert.Single(home.Timesheets);
            // The list shows the project's name rather than its code, and the shift in 12-hour
            // form.
            Assert.Equal(("OFFSHORE PLATFORM A", "8.00 AM TO 5.00 PM"), (day.Project, day.ShiftLabel));
        }

        [Fact]
        public void AttachmentsArePickedDeletedAndGoUpWithTheDaySubmittedFromEdit()
        {
            var add = OpenAddPage();
            FillForm();
            foreach (var name in new[] { "receipt.jpg", "extra.jpg" })
            {
                // Each photo is a three-byte file in app data, whose path is given as the answer
                // to the picker opened from the title menu. The loop waits until that file appears
                // in the list before picking the next one.
                var photo = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, name);
                System.IO.File.WriteAllBytes(photo, new byte[] { 7, 7, 7 });
                Tap("TitleView.MenuButton");
                Answer(photo);
                Until(() => add.Attachments.Any(a => a.FileName == name));
            }

            // A row's trash button deletes after the confirm.
            Tap("StacklayoutAttachments.1");
            // Answering "no" to the confirm keeps both attachments.
            Answer("no");
            Assert.Equal(2, add.Attachments.Count);
            // Row 1 is the second photo, so confirming leaves only receipt.jpg.
            Tap("StacklayoutAttachments.1");
            Answer("yes");
            Assert.Equal("receipt.jpg", Assert.Single(add.Attachments).FileName);
            Tap("SaveButton");
            UntilShown<CalendarPage>();
            Settled();

            // A draft opens back in the add page, where its saved attachment must load before
            // submitting.
            DeviceConsole.Execute("select TimesheetsCollectionView 0");
            UntilShown<AddTimesheetPage>();
            Until(() => ViewModel<AddTimesheetViewModel>().Attachments.Count == 1);
            Tap("SubmitButton");
            UntilShown<CalendarPage>();
            Settled();
            // The server now holds exactly one day, submitted, for today.
            var day = Timesheets.RefreshTimesheets().Wait().Single();
            // The day goes up as it was saved, at midnight.
            Assert.Equal((TimesheetStatus.Submitted, DateTime.Today), (day.Status, day.TimesheetDate));
            var sent = Assert.Single(Timesheets.GetOnlineAttachments(day.DocumentReference, "TMESHT").Wait());
            // The uploaded attachment's content is the Base64 of the three bytes written, so the
            // file goes up unchanged.
            Assert.Equal(Convert.ToBase64String(new byte[] { 7, 7, 7 }), sent.FileString);

            // Its detail page shows the attachment and deletes it on the server.
            DeviceConsole.Execute("select TimesheetsCollectionView 0");
            // A submitted day opens in the detail page, not the add page.
            UntilShown<DetailTimesheetPage>();
            Until(() => ViewModel<DetailTimesheetViewModel>().Attachments.Count == 1);
            Tap("AttachmentsLayout.0");
            Answer("yes");
            Assert.Empty(Timesheets.GetOnlineAttachments(day.DocumentReference, "TMESHT").Wait());
        }

        [Fact]
        public void SaveRefusesAnIncompleteForm()
        {
            OpenAddPage();
            // Checks run in a set order. The missing approver is reported first, then the cleared
            // location, then the hour checks.
            FillForm(withApprover: false);
            Tap("SaveButton");
            Assert.Equal("Please select at least one approver.", Answer("ok"));

            Pick("Approver1Picker", 0);
            // Index -1 clears the location, so only a required field is missing.
            Pick("LocationPicker", -1);
            Tap("SaveButton");
            Assert.Equal("Please fill all required fields", Answer("ok"));

            Pick("LocationPicker", 0);
            // 08:00 to 08:00 gives 0 worked hours, which is refused.
            Do(() => Find<TimePicker>("WorkedHoursToPicker").Time = new TimeSpan(8, 0, 0));
            Tap("SaveButton");
            Assert.StartsWith("You are entering 0 Worked Hours", Answer("ok"));

            Do(() =>
            {
                // 08:00 to 09:00 on the next day is 25 hours, over the 24-hour limit.
                Find<TimePicker>("WorkedHoursToPicker").Time = new TimeSpan(9, 0, 0);
                Find<CheckBox>("WorkedHoursNextDayIndicator").IsChecked = true;
            });
            Tap("SaveButton");
            Assert.Equal("Worked Hours cannot be more than 24 hours.", Answer("ok"));
            // After every refusal the add page is still the current page.
            Assert.IsType<AddTimesheetPage>(Current);
        }

        [Fact]
        public void OvertimeRecordsAreCheckedAddedEditedAndDeleted()
        {
            var add = OpenAddPage();
            FillForm();
            // Turning overtime on shows the overtime entry grid.
            Do(() => Find<Switch>("OvertimeSwitch").IsToggled = true);
            Assert.True(Find<View>("OvertimeGrid").IsVisible);

            // A night shift's overtime past midnight lies in its worked hours.
            Pick("ShiftPicker", 1);
            Pick("OvertimeTypePicker", 0);
            // Both next-day boxes are set, so the worked hours and the 23:00–01:00 overtime are
            // compared across midnight.
            Do(() => Find<CheckBox>("WorkedHoursNextDayIndicator").IsChecked = Find<CheckBox>("AddOneDayCheckbox").IsChecked = true);
            Overtime(23, 1, "night");
            Assert.Equal("OT hours should not overlap with working hours", Answer("ok"));
            // The test then returns to the day shift, 08:00–17:00, for the remaining checks, and
            // picks the overtime type again.
            Do(() => Find<CheckBox>("WorkedHoursNextDayIndicator").IsChecked = Find<CheckBox>("AddOneDayCheckbox").IsChecked = false);
            Pick("ShiftPicker", 0);
            Pick("OvertimeTypePicker", 0);

            void Overtime(int from, int to, string description)
            {
                Do(() =>
                {
                    Find<TimePicker>("OvertimeHoursFromTimePicker").Time = TimeSpan.FromHours(from);
                    Find<TimePicker>("OvertimeHoursToTimePicker").Time = TimeSpan.FromHours(to);
                    Find<Editor>("OvertimeDescriptionEditor").Text = description;
                });
                Tap("SaveOTButton");
            }

            // 16:00–18:00 overlaps the shift's last hour. 17:00–19:00 starts exactly at shift end
            // and is accepted once it has a description.
            Overtime(16, 18, "late");
            Assert.Equal("OT hours should not overlap with working hours", Answer("ok"));
            Overtime(17, 19, "");
            Assert.Equal("Please Enter OT Description.", Answer("ok"));
            Overtime(17, 19, "pump repair");
            // 17:00–19:00 gives 2.00 hours.
            Assert.Equal("2.00", Assert.Single(add.OverTimes).TotalActualOvertimeHours);
            Overtime(18, 20, "again");
            // 18:00–20:00 overlaps the 17:00–19:00 record already saved.
            Assert.Equal("OT Time overlapped with another OT record.", Answer("ok"));

            // Editing hides the row buttons until saved or cancelled; after a cancel a save adds a
            // record; the row shows the edit.
            Tap("OverTimesLayout.0.EditOTButton");
            Assert.False(add.OverTimes[0].IsEditVisible);
            Do(() => add.CancelOTCommand.Execute(null));
            Assert.True(add.OverTimes[0].IsEditVisible);
            // After the cancel, saving adds a second record rather than changing the first.
            Overtime(20, 21, "report");
            Assert.Equal(new[] { "pump repair", "report" }, add.OverTimes.Select(x => x.OvertimeDescription));
            Tap("OverTimesLayout.0.EditOTButton");
            // Saving while row 0 is being edited replaces it. 17:00–20:00 shows as 3.00 hours in
            // the row's screen text.
            Overtime(17, 20, "pump fixed");
            Assert.Contains("[0] Edit | Delete | OT Type | 1.5 OT [ 1700 - 2200 ] | Description | pump fixed | OT Time | 17:00 - 20:00 | OT Hours | 3.00", DeviceConsole.Screen());

            // Row 1 is the "report" record, leaving one overtime row.
            Tap("OverTimesLayout.1.DeleteOTButton");
            Assert.Single(add.OverTimes);
            // A shift change answered "No" keeps the shift and its overtime type.
            Pick("ShiftPicker", 1);
            Answer("no");
            Tap("SaveButton");
            UntilShown<CalendarPage>();
            Settled();

            // The save still yields exactly one calendar event, dated today.
            var saved = Assert.Single(On(() => ViewModel<CalendarViewModel>()).CalendarEvents);
            Assert.Equal(DateTime.Today, saved.StartTime);
        }
    }
}
