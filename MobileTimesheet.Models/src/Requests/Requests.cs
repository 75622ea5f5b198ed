/*
 * Request bodies that the REST client serializes for login, profile, timesheet search, submission,
 * cancellation and attachment deletion; they hold values only. SubmitTimesheetRequest is also the
 * base of TimesheetResponse, so its fields shape what the search returns as well.
 */
using System;

namespace MobileTimesheet.Models.Requests
{
    public class LoginRequest
    {
        /// <summary>
        /// Both credentials are set at construction; the class has no parameterless constructor.
        /// </summary>
        public LoginRequest(string employeeId, string password)
        {
            EmployeeId = employeeId;
            Password = password;
        }

        public string EmployeeId { get; set; }
        public string Password { get; set; }
    }

    public class ProfileRequest
    {
        public string EmployeeNumber { get; set; }
        public string Department { get; set; }
    }

    public class GetTimesheetRequest
    {
        public string EmployeeNumber { get; set; }
        /// <summary>
        /// The search window is given as two offsets, so the caller's time zone travels with each
        /// bound.
        /// </summary>
        public DateTimeOffset TimesheetDateFrom { get; set; }
        public DateTimeOffset TimesheetDateTo { get; set; }
    }

    public class SubmitTimesheetRequest
    {
        public long Pk { get; set; }
        public string EmployeeNumber { get; set; }
        public DateTime Date { get; set; }
        public string Project { get; set; }
        public string App1PostID { get; set; }
        public string App2PostID { get; set; }
        public string Location { get; set; }
        public string Activity { get; set; }
        public string Shiftcode { get; set; }
        public DateTimeOffset SubmitDate { get; set; }
        public string Submitter { get; set; }
        public string Remark { get; set; }
        /// <summary>
        /// Each day is sent with its periods, normal work and overtime alike, as an array of detail
        /// rows.
        /// </summary>
        public TimesheetDetailRequest[] TimesheetDailies { get; set; }
    }

    /// <summary>
    /// One period of a day: WorkType "NW" for normal work or "OT" for overtime; times are "HHmm",
    /// with "+" on an end that falls on the next day.
    /// </summary>
    public class TimesheetDetailRequest
    {
        public long Pk { get; set; }
        public string WorkType { get; set; }
        public string Description { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public long Minutes { get; set; }
        public string OvertimeCode { get; set; }
    }

    public class CancelTimesheetRequest
    {
        /// <summary>
        /// Pk is nullable here, unlike the long Pk of SubmitTimesheetRequest, so a cancel can carry
        /// a day that has no backend key.
        /// </summary>
        public long? Pk { get; set; }
        public DateTime TimesheetDate { get; set; }
        public string DocumentReference { get; set; }
        public string CancelRemark { get; set; }
    }

    public class DeleteAttachmentRequest
    {
        public long FilePk { get; set; }
        public string FileName { get; set; }
    }
}
