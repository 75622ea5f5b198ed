using System;
using System.Linq;
using System.Reactive.Linq;
using MobileTimesheet.Models.Enums;
using System.Reactive;
using MobileTimesheet.Modules.Calendars;
using MobileTimesheet.Modules.Timesheets;
using Xamarin.Forms;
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
            Assert.Equal(new TimeSpan(8, 0, 0), Find<TimePicker>("WorkedHoursFromTimePicker").Time);

            Tap("SaveButton");
            UntilShown<CalendarPage>();
            Settled();

            var home = ViewModel<CalendarViewModel>();
            Assert.Contains(home.CalendarEvents, e => e.StartTime == DateTime.Today);
            Do(() => home.SelectedDate = null);
            Do(() => home.SelectedDate = DateTime.Today);
            var day = Assert.Single(home.Timesheets);
            Assert.Equal(("OFFSHORE PLATFORM A", "8.00 AM TO 5.00 PM"), (day.Project, day.ShiftLabel));
        }

        [Fact]
        public void AttachmentsArePickedAndGoUpWithTheSubmittedDay()
        {
            var add = OpenAddPage();
            FillForm();
            var photo = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "receipt.jpg");
            System.IO.File.WriteAllBytes(photo, new byte[] { 7, 7, 7 });
            Tap("TitleView.MenuButton");
            Answer(photo);
            Assert.Equal("receipt.jpg", Assert.Single(add.Attachments).FileName);

            Tap("SubmitButton");
            UntilShown<CalendarPage>();
            Settled();
            var day = Timesheets.RefreshTimesheets().Wait().Single();
            Assert.Equal(TimesheetStatus.Submitted, day.Status);
            var sent = Assert.Single(Timesheets.GetOnlineAttachments(day.DocumentReference, "TMESHT").Wait());
            Assert.Equal(Convert.ToBase64String(new byte[] { 7, 7, 7 }), sent.FileString);
        }

        [Fact]
        public void SaveRefusesAnIncompleteForm()
        {
            OpenAddPage();
            FillForm(withApprover: false);
            Tap("SaveButton");
            Assert.Equal("Please select at least one approver.", Answer("ok"));

            Pick("Approver1Picker", 0);
            Pick("LocationPicker", -1);
            Tap("SaveButton");
            Assert.Equal("Please fill all required fields", Answer("ok"));

            Pick("LocationPicker", 0);
            Do(() => Find<TimePicker>("WorkedHoursToPicker").Time = new TimeSpan(8, 0, 0));
            Tap("SaveButton");
            Assert.StartsWith("You are entering 0 Worked Hours", Answer("ok"));

            Do(() =>
            {
                Find<TimePicker>("WorkedHoursToPicker").Time = new TimeSpan(9, 0, 0);
                Find<CheckBox>("WorkedHoursNextDayIndicator").IsChecked = true;
            });
            Tap("SaveButton");
            Assert.Equal("Worked Hours cannot be more than 24 hours.", Answer("ok"));
            Assert.IsType<AddTimesheetPage>(Current);
        }

        [Fact]
        public void OvertimeRecordsAreCheckedAddedEditedAndDeleted()
        {
            var add = OpenAddPage();
            FillForm();
            Do(() => Find<Switch>("OvertimeSwitch").IsToggled = true);
            Assert.True(Find<View>("OvertimeGrid").IsVisible);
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

            Overtime(16, 18, "late");
            Assert.Equal("OT hours should not overlap with working hours", Answer("ok"));
            Overtime(17, 19, "");
            Assert.Equal("Please Enter OT Description.", Answer("ok"));
            Overtime(17, 19, "pump repair");
            Assert.Equal("2.00", Assert.Single(add.OverTimes).TotalActualOvertimeHours);
            Overtime(18, 20, "again");
            Assert.Equal("OT Time overlapped with another OT record.", Answer("ok"));

            // Editing hides the row buttons until saved or cancelled.
            Do(() => add.EditOTCommand.Execute(add.OverTimes[0]));
            Assert.False(add.OverTimes[0].IsEditVisible);
            Do(() => add.CancelOTCommand.Execute(null));
            Assert.True(add.OverTimes[0].IsEditVisible);
            Do(() => add.EditOTCommand.Execute(add.OverTimes[0]));
            Overtime(17, 20, "pump repair");
            Assert.Equal(("3.00", true), (add.OverTimes[0].TotalActualOvertimeHours, add.OverTimes[0].IsDeleteVisible));

            Overtime(20, 21, "report");
            Do(() => add.DeleteOTCommand.Execute(add.OverTimes[1]));
            Tap("SaveButton");
            UntilShown<CalendarPage>();
            Settled();

            var saved = Assert.Single(On(() => ViewModel<CalendarViewModel>()).CalendarEvents);
            Assert.Equal(DateTime.Today, saved.StartTime);
        }
    }
}
