/*
 * Turns a user and their timesheets into submit requests. Each timesheet yields one request whose
 * detail list holds a normal-work entry, then one overtime entry per record when overtime is
 * flagged. Times are HHmm strings, and a trailing plus marks an end on the next day. The batch
 * overload validates its input, sorts by date and concatenates the per-timesheet results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileTimesheet.Commons.Extensions;
using MobileTimesheet.Models.Requests;

namespace MobileTimesheet.Models.Mappers
{
    public static class TimesheetMapper
    {
        /// <summary>
        /// As a .NET format string, HH is the 24-hour clock, so 18:30 renders as 1830.
        /// </summary>
        private const string TimeFormatter = "HHmm";

        public static List<SubmitTimesheetRequest> ToSubmitTimesheetRequest(this (User, Timesheet) model)
        {
            var (user, timesheet) = model;
            // Normal work comes first: a 22:00 to 06:00 shift is sent as 2200 and 0600+.
            var timesheetDetails = new List<TimesheetDetailRequest>
            {
                new()
                {
                    // GetValueOrDefault sends 0 when the timesheet has no detail key yet.
                    Pk = timesheet.DetailPk.GetValueOrDefault(),
                    WorkType = "NW",
                    StartTime = timesheet.WorkedHoursFrom.ToTimeString(TimeFormatter),
                    EndTime = timesheet.IsWorkedHoursNextDay
                        ? $"{timesheet.WorkedHoursTo.ToTimeString(TimeFormatter)}+"
                        : timesheet.WorkedHoursTo.ToTimeString(TimeFormatter),
                    Minutes = GetTotalMinutes(timesheet)
                }
            };

            // Overtime entries depend on IsOvertime, not on Overtimes being non-empty. Each entry
            // applies its own IsAddOneDay flag for the plus suffix.
            if (timesheet.IsOvertime)
            {
                foreach (var ot in timesheet.Overtimes)
                {
                    timesheetDetails.Add(new TimesheetDetailRequest
                    {
                        Pk = ot.OvertimePk.GetValueOrDefault(),
                        WorkType = "OT",
                        Description = ot.OvertimeDescription,
                        StartTime = ot.ActualOvertimeHoursFrom.ToTimeString(TimeFormatter),
                        EndTime = ot.ActualOvertimeHoursTo.ToTimeString(TimeFormatter) + (ot.IsAddOneDay ? "+" : ""),
                        Minutes = ToOvertimeMinutes(ot.TotalActualOvertimeHours),
                        OvertimeCode = ot.OvertimeTypeCode
                    });
                }
            }

            // SubmitDate is the local clock at mapping time. Location, Activity and Shift are
            // dereferenced, so each must be non-null.
            return new List<SubmitTimesheetRequest>
            {
                new()
                {
                    Pk = timesheet.Pk.GetValueOrDefault(),
                    EmployeeNumber = user.EmployeeNumber,
                    Date = timesheet.TimesheetDate,
                    Project = timesheet.ProjectCode,
                    App1PostID = timesheet.App1PostID,
                    App2PostID = timesheet.App2PostID,
                    Location = timesheet.Location.Code,
                    Activity = timesheet.Activity.Code,
                    Shiftcode = timesheet.Shift.Code,
                    SubmitDate = DateTimeOffset.Now,
                    Submitter = user.EmployeeNumber,
                    TimesheetDailies = timesheetDetails.ToArray(),
                    Remark = timesheet.TrainingOrMeetingDescription
                }
            };
        }

        public static List<SubmitTimesheetRequest> ToSubmitTimesheetRequest(
            this (User user, IEnumerable<Timesheet> timesheets) model)
        {
            // Null or empty timesheets are rejected before the user is checked, each with
            // ArgumentNullException.
            if (model.timesheets == null || !model.timesheets.Any())
            {
                throw new ArgumentNullException("timesheets");
            }

            if (model.user == null)
            {
                throw new ArgumentNullException("user");
            }

            var timesheets = model.timesheets.OrderBy(x => x.TimesheetDate);
            var user = model.user;
            var timesheetRequests = new List<SubmitTimesheetRequest>();
            foreach (var timesheet in timesheets)
            {
                // Each single-timesheet call returns one request, giving one entry per timesheet.
                timesheetRequests.AddRange(ToSubmitTimesheetRequest((user, timesheet)));
            }

            return timesheetRequests;
        }

        /// <summary>
        /// The part after the dot counts whole minutes, not a fraction: "2.30" gives 2*60+30 = 150.
        /// Without a dot, times[1] throws IndexOutOfRangeException.
        /// </summary>
        private static long ToOvertimeMinutes(this string overtimeHours)
        {
            var times = overtimeHours.Split(new[] { '.' });
            var hours = long.Parse(times[0]);
            var minutes = long.Parse(times[1]);

            return hours * 60 + minutes;
        }

        private static long ToTotalMinutes(this Timesheet timesheet)
        {
            var timeTo = timesheet.IsWorkedHoursNextDay
                ? timesheet.WorkedHoursTo.Add(TimeSpan.FromDays(1))
                : timesheet.WorkedHoursTo;
            var totalMinutes = (timeTo - timesheet.WorkedHoursFrom).TotalMinutes;
            return (long)totalMinutes;
        }

        /// <summary>
        /// Adds a day to the end time for next-day shifts: 22:00 to 06:00 gives 30h minus 22h = 480
        /// minutes. The long cast drops fractional minutes.
        /// </summary>
        private static long GetTotalMinutes(Timesheet timesheet)
        {
            var timeTo = timesheet.IsWorkedHoursNextDay
                ? timesheet.WorkedHoursTo.Add(TimeSpan.FromDays(1))
                : timesheet.WorkedHoursTo;
            var totalMinutes = (timeTo - timesheet.WorkedHoursFrom).TotalMinutes;
            return (long)totalMinutes;
        }
    }
}
