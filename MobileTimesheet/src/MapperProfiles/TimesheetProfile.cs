/*
 * Registers three AutoMapper maps: backend day responses to Timesheet, Timesheet to cancel
 * requests, and Timesheet to the submit list's check box rows. For responses, ToTimesheet sorts
 * the detail rows by work type. The first "NW" row gives the worked hours and each "OT" row gives
 * one overtime entry, with ToTime parsing "HHmm" text and ToHours formatting minute counts.
 */
using System;
using System.Globalization;
using System.Linq;
using AutoMapper;
using MobileTimesheet.Controls.ViewCells;
using MobileTimesheet.Models;
using MobileTimesheet.Models.Requests;
using MobileTimesheet.Models.Responses;

namespace MobileTimesheet.MapperProfiles
{
    /// <summary>
    /// Maps the backend's days to timesheets, timesheets to cancel requests and to the check box
    /// rows of the submit list.
    /// </summary>
    public class TimesheetProfile : Profile
    {
        public TimesheetProfile()
        {
            // ConvertUsing hands the whole conversion to ToTimesheet, so AutoMapper's member
            // matching plays no part in this map.
            CreateMap<TimesheetResponse, Timesheet>().ConvertUsing(response => ToTimesheet(response));
            // With no member configuration, AutoMapper fills the request's members from Timesheet
            // members of the same name.
            CreateMap<Timesheet, CancelTimesheetRequest>();
            // Timesheet is set before TimesheetStatus, whose setter reads it.
            CreateMap<Timesheet, CheckBoxTimesheetViewModel>().ConvertUsing(timesheet => new CheckBoxTimesheetViewModel
            {
                Timesheet = timesheet,
                TimesheetDate = timesheet.TimesheetDate.ToString("dd MMM yyyy", CultureInfo.InvariantCulture),
                Activity = timesheet.Activity != null ? timesheet.Activity.Description : "",
                Project = timesheet.ProjectName ?? timesheet.ProjectCode ?? "",
                ShiftLabel = timesheet.Shift != null ? timesheet.Shift.Description : null,
                Location = timesheet.Location != null ? timesheet.Location.Description : null,
                TimesheetStatus = timesheet.Status
            });
        }

        /// <summary>
        /// "HHmm" with "+" on a time of the next day.
        /// </summary>
        private static TimeSpan ToTime(string time) =>
            string.IsNullOrEmpty(time) ? TimeSpan.Zero : new TimeSpan(int.Parse(time.Substring(0, 2)), int.Parse(time.Substring(2, 2)), 0);

        /// <summary>
        /// Formats minutes as hours and minutes, not as a decimal fraction: 135 gives "2.15" and 65
        /// gives "1.05".
        /// </summary>
        private static string ToHours(long minutes) => $"{minutes / 60}.{minutes % 60:00}";

        private static Timesheet ToTimesheet(TimesheetResponse response)
        {
            // A null detail list becomes empty, which gives zero worked hours, IsOvertime false
            // and a null overtime total. Only the first "NW" row supplies worked hours, and any
            // further "NW" rows are dropped.
            var details = response.TimesheetDailies ?? new TimesheetDetailRequest[0];
            var work = details.FirstOrDefault(d => d.WorkType == "NW");
            // ToTime reads only the first four characters, so "0130+" gives 1:30 and the trailing
            // "+" is carried separately as IsAddOneDay. A null or empty time gives zero.
            var overtimes = details.Where(d => d.WorkType == "OT").Select(d => new Timesheet.TimeSheet_Overtime
            {
                OvertimePk = d.Pk,
                OvertimeTypeCode = d.OvertimeCode,
                OvertimeDescription = d.Description,
                ActualOvertimeHoursFrom = ToTime(d.StartTime),
                ActualOvertimeHoursTo = ToTime(d.EndTime),
                IsAddOneDay = d.EndTime?.EndsWith("+") == true,
                TotalActualOvertimeHours = ToHours(d.Minutes)
            }).ToList();
            // The first overtime row also fills Timesheet's single-overtime fields; with no
            // overtime rows they stay null or zero.
            var first = overtimes.FirstOrDefault();

            // Location, Activity and Shift get only their codes here, and ProjectName is not set
            // by this map, so the submit-list row falls back to ProjectCode. The overtime total
            // sums every "OT" row's minutes: rows of 90 and 45 give 135, shown as "2.15".
            return new Timesheet
            {
                Pk = response.Pk,
                DetailPk = work?.Pk,
                TimesheetDate = response.Date,
                ProjectCode = response.Project,
                App1PostID = response.App1PostID,
                App2PostID = response.App2PostID,
                Location = new Location { Code = response.Location },
                Activity = new Activity { Code = response.Activity },
                Shift = new Shift { Code = response.Shiftcode },
                WorkedHoursFrom = ToTime(work?.StartTime),
                WorkedHoursTo = ToTime(work?.EndTime),
                IsWorkedHoursNextDay = work?.EndTime?.EndsWith("+") == true,
                IsOvertime = overtimes.Any(),
                Overtimes = overtimes,
                OvertimePk = first?.OvertimePk,
                OvertimeTypeCode = first?.OvertimeTypeCode,
                OvertimeDescription = first?.OvertimeDescription,
                ActualOvertimeHoursFrom = first?.ActualOvertimeHoursFrom ?? TimeSpan.Zero,
                ActualOvertimeHoursTo = first?.ActualOvertimeHoursTo ?? TimeSpan.Zero,
                IsAddOneDay = first?.IsAddOneDay == true,
                TotalActualOvertimeHours = overtimes.Any() ? ToHours(details.Where(d => d.WorkType == "OT").Sum(d => d.Minutes)) : null,
                TrainingOrMeetingDescription = response.Remark,
                Status = response.Status,
                DocumentReference = response.DocRef,
                CancelRemark = response.CancelRemark,
                ApproverComment = response.ApproverComment,
                IsAlreadyRequestToCancel = response.IsCancelRequested
            };
        }
    }
}
