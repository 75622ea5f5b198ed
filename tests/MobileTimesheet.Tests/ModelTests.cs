/*
 * Checks model and service code without starting the app. It covers the mapper that turns a user
 * and timesheets into submit requests, the salted password hash, and the exception built from the
 * server's submit errors. Day builds the timesheets that these tests and the list tests send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileTimesheet.Models;
using MobileTimesheet.Models.Exceptions;
using MobileTimesheet.Models.Mappers;
using MobileTimesheet.Models.Responses;
using MobileTimesheet.Services;
using Xunit;

namespace MobileTimesheet.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// Uses fixed catalog codes and whole-hour times, and nextDay marks an end time that falls
        /// on the following day.
        /// </summary>
        internal static Timesheet Day(DateTime date, int from, int to, bool nextDay = false) => new Timesheet
        {
            Id = Guid.NewGuid(),
            TimesheetDate = date,
            ProjectCode = "P100",
            Location = new Location { Code = "SPT" },
            Activity = new Activity { Code = "A1" },
            Shift = new Shift { Code = "DAY" },
            WorkedHoursFrom = TimeSpan.FromHours(from),
            WorkedHoursTo = TimeSpan.FromHours(to),
            IsWorkedHoursNextDay = nextDay
        };

        [Fact]
        public void MapperSendsOneNormalDetailAndOneOvertimeDetailPerRecord()
        {
            // A night shift from 22:00 to 06:00, ending the next day.
            var day = Day(new DateTime(2026, 3, 10), 22, 6, nextDay: true);
            day.IsOvertime = true;
            day.Overtimes.Add(new Timesheet.TimeSheet_Overtime
            {
                OvertimeTypeCode = "OT1", ActualOvertimeHoursFrom = TimeSpan.FromHours(6),
                ActualOvertimeHoursTo = new TimeSpan(8, 30, 0), TotalActualOvertimeHours = "2.30"
            });
            // This overtime crosses midnight, so IsAddOneDay is set.
            day.Overtimes.Add(new Timesheet.TimeSheet_Overtime
            {
                OvertimeTypeCode = "OT2", ActualOvertimeHoursFrom = TimeSpan.FromHours(23),
                ActualOvertimeHoursTo = TimeSpan.FromHours(1), IsAddOneDay = true, TotalActualOvertimeHours = "2.00"
            });

            // One day gives one request, whose dailies hold the normal hours first and then one
            // entry per overtime.
            var request = (new User { EmployeeNumber = "E1" }, (IEnumerable<Timesheet>)new[] { day }).ToSubmitTimesheetRequest().Single();

            Assert.Equal(new[] { "NW", "OT", "OT" }, request.TimesheetDailies.Select(x => x.WorkType));
            // Times are sent as HHmm with a trailing + for the next day, and 22:00 to 06:00 the
            // next day is 8 hours, or 480 minutes.
            Assert.Equal(("2200", "0600+", 480L), (request.TimesheetDailies[0].StartTime, request.TimesheetDailies[0].EndTime, request.TimesheetDailies[0].Minutes));
            // Overtime from 06:00 to 08:30 spans 150 minutes.
            Assert.Equal(("0600", "0830", 150L), (request.TimesheetDailies[1].StartTime, request.TimesheetDailies[1].EndTime, request.TimesheetDailies[1].Minutes));
            // IsAddOneDay gives the second overtime's 01:00 end the + mark.
            Assert.Equal("0100+", request.TimesheetDailies[2].EndTime);
            Assert.Equal(("E1", "SPT", "DAY"), (request.EmployeeNumber, request.Location, request.Shiftcode));
        }

        [Fact]
        public void MapperRefusesAnEmptyListAndANullUser()
        {
            // An empty timesheet list is refused with ArgumentNullException, and so is a null
            // user.
            Assert.Throws<ArgumentNullException>(() => (new User(), (IEnumerable<Timesheet>)new Timesheet[0]).ToSubmitTimesheetRequest());
            Assert.Throws<ArgumentNullException>(() => ((User)null, (IEnumerable<Timesheet>)new[] { Day(DateTime.Today, 8, 17) }).ToSubmitTimesheetRequest());
        }

        [Fact]
        public void PasswordHashVerifiesOnlyTheSameCredentials()
        {
            var hash = PasswordHelper.HashPassword("E1", "secret");

            Assert.True(PasswordHelper.VerifyPassword("E1", "secret", hash));
            // The check is case-sensitive on the password and tied to the employee number.
            Assert.False(PasswordHelper.VerifyPassword("E1", "Secret", hash));
            Assert.False(PasswordHelper.VerifyPassword("E2", "secret", hash));
            // Salted: the same credentials are stored differently each time.
            Assert.NotEqual(hash, PasswordHelper.HashPassword("E1", "secret"));
        }

        [Fact]
        public void SubmitExceptionListsEachDayOnceWithTheFirstMessage()
        {
            // Two errors fall on 10 March at different hours, and one falls on 11 March.
            var exception = new SubmitTimesheetException(new[]
            {
                new ErrorSubmitTimesheetResponse { Message = "Exists overlapped A", Date = new DateTime(2026, 3, 10, 8, 0, 0) },
                new ErrorSubmitTimesheetResponse { Message = "Exists overlapped B", Date = new DateTime(2026, 3, 10, 17, 0, 0) },
                new ErrorSubmitTimesheetResponse { Message = "Exists overlapped C", Date = new DateTime(2026, 3, 11) }
            });

            Assert.Equal("Exists overlapped A", exception.Message);
            // Dates are reduced to their day and listed once each, in order, and the message is
            // the first error's.
            Assert.Equal(new[] { new DateTime(2026, 3, 10), new DateTime(2026, 3, 11) }, exception.ErrorDates);
        }
    }
}
