/*
 * Plain data classes for the reference lists the timesheet screens pick from (projects with their
 * activities, locations, shifts, overtime types and approvers), plus the signed-in user and file
 * attachments. They hold values only and carry no behaviour.
 */
using System;
using System.Collections.Generic;

namespace MobileTimesheet.Models
{
    public class User
    {
        public string EmployeeNumber { get; set; }
        public string Name { get; set; }
        public string Position { get; set; }
        public string Department { get; set; }
    }

    public class Activity
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public bool IsLeave { get; set; }
    }

    public class Location
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public class Project
    {
        public string Code { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Starts as an empty list, so a project built here, or read without an Activities value,
        /// can be enumerated without a null check.
        /// </summary>
        public IEnumerable<Activity> Activities { get; set; } = new List<Activity>();
    }

    /// <summary>
    /// A work shift; ScheduleIn and ScheduleOut are "hhmm" strings, StartHour and EndHour the same
    /// times as spans.
    /// </summary>
    public class Shift
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string ScheduleIn { get; set; }
        public string ScheduleOut { get; set; }
        public TimeSpan StartHour { get; set; }
        public TimeSpan EndHour { get; set; }
        /// <summary>
        /// Defaults to true, so a shift counts as on a working day unless something sets it false.
        /// </summary>
        public bool IsInWorkingDay { get; set; } = true;
        public bool IsPublicHoliday { get; set; }
    }

    public class Overtime
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// OvertimeFrom and OvertimeTo are kept as strings, unlike the TimeSpan hours on Shift.
        /// </summary>
        public string OvertimeFrom { get; set; }
        public string OvertimeTo { get; set; }
        public string ShiftCode { get; set; }
    }

    /// <summary>
    /// An approver; AppType 1 is the first approver, 2 the second.
    /// </summary>
    public class Supervisor
    {
        public string AppPostID { get; set; }
        public int AppType { get; set; }
        public string Empno { get; set; }
        public string Name { get; set; }
    }

    public class Attachment
    {
        /// <summary>
        /// The same long key that DeleteAttachmentRequest.FilePk and the API's attachment-detail
        /// call take.
        /// </summary>
        public long FilePk { get; set; }
        public string FileName { get; set; }
        public string FileString { get; set; }
        public string FilePath { get; set; }
        public byte[] FileBytes { get; set; }
    }
}
