/*
 * Serves fixed, in-memory timesheet records through the ITimesheetService interface, with no
 * network or storage involved. The constructor builds one Shift value, and that value is assigned
 * to the Shift property of every record produced by the five data-returning methods. Each of those
 * methods builds a fresh list when it is called and wraps it in Observable.Return, so a subscriber
 * receives exactly one list and then completion. Record dates come from DateTime.Now or from the
 * caller's date argument, read at call time. Status comes from literal values, except in one
 * GetMyTimesheets overload where the caller supplies it.
 */
using MobileTimesheet.Models;
using MobileTimesheet.Models.Enums;
using Refit;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace MobileTimesheet.Services.Timesheet
{
    /// <summary>
    /// The only state is the shift field, and nothing is kept between calls. Each data-returning
    /// call allocates new Timesheet, Activity and Location objects, so a list returned by one call
    /// is unaffected by later calls or by changes made to another call's results.
    /// </summary>
    public class DummyTimesheetService : ITimesheetService
    {
        /// <summary>
        /// Built once per instance in the constructor and assigned to Shift on every record this
        /// class returns. Because the field is readonly it cannot be reassigned after construction,
        /// so all lists from one instance carry the same shift data.
        /// </summary>
        readonly Models.Shift _shift;

        /// <summary>
        /// Takes no dependencies, so it can be constructed wherever an ITimesheetService is
        /// resolved without any extra setup or configuration.
        /// </summary>
        public DummyTimesheetService()
        {
            // ScheduleIn, ScheduleOut and Description are three separate string literals, and
            // nothing ties them together, so editing one leaves the other two as they were. The
            // schedule here is independent of the WorkedHoursFrom and WorkedHoursTo spans set on
            // the records below, and no code in this class compares them.
            _shift = new Models.Shift
                {
                    Code = "A01",
                    ScheduleIn = "1400",
                    ScheduleOut = "2200",
                    Description = "2.00 PM TO 10.00 PM"
                };
        }
        public IObservable<Unit> AddTimesheet(Models.Timesheet timesheet)
        {
            throw new NotImplementedException();
        }

        public IObservable<Unit> CancelTimesheet(Models.Timesheet timesheet)
        {
            throw new NotImplementedException();
        }

        public IObservable<Unit> ChangeStatusTimesheet(Guid timesheetId, TimesheetStatus timesheetStatus)
        {
            throw new NotImplementedException();
        }

        public IObservable<Unit> ChangeStatusTimesheet(IEnumerable<Guid> timesheetId, TimesheetStatus timesheetStatus)
        {
            throw new NotImplementedException();
        }

        public IObservable<Unit> ConfirmAllTimesheets()
        {
            throw new NotImplementedException();
        }

        public IObservable<Unit> DeleteTimesheet(Guid timesheetId)
        {
            throw new NotImplementedException();
        }

        public IObservable<Unit> DeleteTimesheets(IEnumerable<Guid> timesheetId)
        {
            throw new NotImplementedException();
        }

        public IObservable<Unit> EditTimesheet(Models.Timesheet timesheet)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns five records with statuses Approved, Draft, Approved, Draft and Booked, dated
        /// today and then one to four days back. Records 1, 3 and 5 carry overtime fields. Records
        /// 2 and 4 set IsOvertime to false and leave the overtime type, hours and description
        /// unset.
        /// </summary>
        public IObservable<System.Collections.Generic.IEnumerable<Models.Timesheet>> GetAllTimesheets()
        {
            // Observable.Return emits the one list and completes. The list, including every
            // DateTime.Now reading, is built when GetAllTimesheets is called rather than on
            // subscription, so subscribing later or more than once yields the same list object
            // with the original timestamps. Each record reads DateTime.Now separately, so their
            // time parts can differ by a few ticks. Example: a call at 09:15 on day D gives dates
            // of about D 09:15, D-1 09:15, D-2 09:15, D-3 09:15 and D-4 09:15, keeping the time of
            // day.
            return Observable.Return(
                new List<Models.Timesheet>
                    {
                        new Models.Timesheet
                        {
                            // Each record gets its own new Activity and Location object with
                            // identical codes and descriptions, so changing one record's Activity
                            // does not touch another's. WorkedHoursFrom 6:30 and WorkedHoursTo
                            // 18:30 give a 12-hour span. On overtime records,
                            // ActualOvertimeHoursFrom and ActualOvertimeHoursTo repeat the same
                            // 6:30 to 18:30 range.
                            Activity = new Activity
                                           {
                                                Code = "1", Description = "1 - OFFSHORE"
                                           },
                            Location = new Location
                                           {
                                                Code = "SPT", Description = "SEPAT"
                                           },
                            ProjectCode = "Sepat Project",
                            Shift = _shift,
                            Status = TimesheetStatus.Approved,
                            TimesheetDate = DateTime.Now,
                            WorkedHoursFrom = new TimeSpan(6, 30, 0),
                            WorkedHoursTo = new TimeSpan(18, 30, 0),
                            IsOvertime = true,
                            OvertimeTypeCode = "OT1",
                            ActualOvertimeHoursFrom = new TimeSpan(6, 30, 0),
                            ActualOvertimeHoursTo = new TimeSpan(18, 30, 0),
                            OvertimeDescription = "Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua."
                        },
                        new Models.Timesheet
                        {
                            Activity = new Activity
                            {
                                Code = "1", Description = "1 - OFFSHORE"
                            },
                            Location = new Location
                            {
                                Code = "SPT", Description = "SEPAT"
                            },
                            ProjectCode = "Sepat Project",
                            Shift = _shift,
                            Status = TimesheetStatus.Draft,
                            TimesheetDate = DateTime.Now.AddDays(-1),
                            WorkedHoursFrom = new TimeSpan(6, 30, 0),
                            WorkedHoursTo = new TimeSpan(18, 30, 0),
                            IsOvertime = false
                        },
                        new Models.Timesheet
                        {
                            Activity = new Activity
                            {
                                Code = "1", Description = "1 - OFFSHORE"
                            },
                            Location = new Location
                            {
                                Code = "SPT", Description = "SEPAT"
                            },
                            ProjectCode = "Sepat Project",
                            Shift = _shift,
                            Status = TimesheetStatus.Approved,
                            TimesheetDate = DateTime.Now.AddDays(-2),
                            WorkedHoursFrom = new TimeSpan(6, 30, 0),
                            WorkedHoursTo = new TimeSpan(18, 30, 0),
                            IsOvertime = true,
                            OvertimeTypeCode = "OT1",
                            ActualOvertimeHoursFrom = new TimeSpan(6, 30, 0),
                            ActualOvertimeHoursTo = new TimeSpan(18, 30, 0),
                            OvertimeDescription = "Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua."
                        },
                        new Models.Timesheet
                        {
                            Activity = new Activity
                            {
                                Code = "1", Description = "1 - OFFSHORE"
                            },
                            Location = new Location
                            {
                                Code = "SPT", Description = "SEPAT"
                            },
                            ProjectCode = "Sepat Project",
                            Shift = _shift,
                            Status = TimesheetStatus.Draft,
                            TimesheetDate = DateTime.Now.AddDays(-3),
                            WorkedHoursFrom = new TimeSpan(6, 30, 0),
                            WorkedHoursTo = new TimeSpan(18, 30, 0),
                            IsOvertime = false
                        },
                        new Models.Timesheet
                        {
                            Activity = new Activity
                            {
                                Code = "1", Description = "1 - OFFSHORE"
                            },
                            Location = new Location
                            {
                                Code = "SPT", Description = "SEPAT"
                            },
                            ProjectCode = "Sepat Project",
                            Shift = _shift,
                            Status = TimesheetStatus.Booked,
                            TimesheetDate = DateTime.Now.AddDays(-4),
                            WorkedHoursFrom = new TimeSpan(6, 30, 0),
                            WorkedHoursTo = new TimeSpan(18, 30, 0),
                            IsOvertime = true,
                            OvertimeTypeCode = "OT1",
                            ActualOvertimeHoursFrom = new TimeSpan(6, 30, 0),
                            ActualOvertimeHoursTo = new TimeSpan(18, 30, 0),
                            OvertimeDescription = "Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua."
                        },
                    });
        }

        public IObservable<System.Collections.Generic.IEnumerable<Models.Timesheet>> RefreshTimesheets()
        {
            throw new NotImplementedException();
        }

        public IObservable<System.Collections.Generic.IEnumerable<Models.Timesheet>> GetMyDraftTimesheets()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Uses the same five-record layout as GetAllTimesheets, but with statuses Approved,
        /// Submitted, Approved, Rejected and Booked, so none of the returned records is Draft. The
        /// date offsets of 0 to -4 days and the overtime pattern on records 1, 3 and 5 are
        /// unchanged.
        /// </summary>
        public IObservable<System.Collections.Generic.IEnumerable<Models.Timesheet>> GetMyNonDraftTimesheets()
        {
            // No filtering takes place here. The absence of Draft comes only from the literal
            // status values below, so a Draft record added to this list would be returned like any
            // other. The list is built at call time, as in the other data-returning methods.
            return Observable.Return(
                new List<Models.Timesheet>
                {
                    new Models.Timesheet
                    {
                        // Apart from its own DateTime.Now reading, this first record matches the
                        // first record of GetAllTimesheets field for field, including the Approved
                        // status and the full set of overtime properties.
                        Activity = new Activity
                        {
                            Code = "1", Description = "1 - OFFSHORE"
                        },
                        Location = new Location
                        {
                            Code = "SPT", Description = "SEPAT"
                        },
                        ProjectCode = "Sepat Project",
                        Shift = _shift,
                        Status = TimesheetStatus.Approved,
                        TimesheetDate = DateTime.Now,
                        WorkedHoursFrom = new TimeSpan(6, 30, 0),
                        WorkedHoursTo = new TimeSpan(18, 30, 0),
                        IsOvertime = true,
                        OvertimeTypeCode = "OT1",
                        ActualOvertimeHoursFrom = new TimeSpan(6, 30, 0),
                        ActualOvertimeHoursTo = new TimeSpan(18, 30, 0),
                        OvertimeDescription = "Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua."
                    },
                    new Models.Timesheet
                    {
                        Activity = new Activity
                        {
                            Code = "1", Description = "1 - OFFSHORE"
                        },
                        Location = new Location
                        {
                            Code = "SPT", Description = "SEPAT"
                        },
                        ProjectCode = "Sepat Project",
                        Shift = _shift,
                        Status = TimesheetStatus.Submitted,
                        TimesheetDate = DateTime.Now.AddDays(-1),
                        WorkedHoursFrom = new TimeSpan(6, 30, 0),
                        WorkedHoursTo = new TimeSpan(18, 30, 0),
                        IsOvertime = false
                    },
                    new Models.Timesheet
                    {
                        Activity = new Activity
                        {
                            Code = "1", Description = "1 - OFFSHORE"
                        },
                        Location = new Location
                        {
                            Code = "SPT", Description = "SEPAT"
                        },
                        ProjectCode = "Sepat Project",
                        Shift = _shift,
                        Status = TimesheetStatus.Approved,
                        TimesheetDate = DateTime.Now.AddDays(-2),
                        WorkedHoursFrom = new TimeSpan(6, 30, 0),
                        WorkedHoursTo = new TimeSpan(18, 30, 0),
                        IsOvertime = true,
                        OvertimeTypeCode = "OT1",
                        ActualOvertimeHoursFrom = new TimeSpan(6, 30, 0),
                        ActualOvertimeHoursTo = new TimeSpan(18, 30, 0),
                        OvertimeDescription = "Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua."
                    },
                    new Models.Timesheet
                    {
                        Activity = new Activity
                        {
                            Code = "1", Description = "1 - OFFSHORE"
                        },
                        Location = new Location
                        {
                            Code = "SPT", Description = "SEPAT"
                        },
                        ProjectCode = "Sepat Project",
                        Shift = _shift,
                        Status = TimesheetStatus.Rejected,
                        TimesheetDate = DateTime.Now.AddDays(-3),
                        WorkedHoursFrom = new TimeSpan(6, 30, 0),
                        WorkedHoursTo = new TimeSpan(18, 30, 0),
                        IsOvertime = false
                    },
                    new Models.Timesheet
                    {
                        Activity = new Activity
                        {
                            Code = "1", Description = "1 - OFFSHORE"
                        },
                        Location = new Location
                        {
                            Code = "SPT", Description = "SEPAT"
                        },
                        ProjectCode = "Sepat Project",
                        Shift = _shift,
                        Status = TimesheetStatus.Booked,
                        TimesheetDate = DateTime.Now.AddDays(-4),
                        WorkedHoursFrom = new TimeSpan(6, 30, 0),
                        WorkedHoursTo = new TimeSpan(18, 30, 0),
                        IsOvertime = true,
                        OvertimeTypeCode = "OT1",
                        ActualOvertimeHoursFrom = new TimeSpan(6, 30, 0),
                        ActualOvertimeHoursTo = new TimeSpan(18, 30, 0),
                        OvertimeDescription = "Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua."
                    },
                });
        }

        public IObservable<System.Collections.Generic.IEnumerable<Models.Timesheet>> GetMySubmittedTimesheets()
        {
            throw new NotImplementedException();
        }

        public IObservable<System.Collections.Generic.IEnumerable<Models.Timesheet>> GetMyApprovedTimesheets()
        {
            throw new NotImplementedException();
        }

        public IObservable<System.Collections.Generic.IEnumerable<Models.Timesheet>> GetMyCancelledTimesheets()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The status does not select records; instead it is stamped on all five, so any
        /// TimesheetStatus value, including one not used elsewhere in this class, comes back on
        /// every item. Example: passing Rejected returns five Rejected records dated today through
        /// four days ago, with overtime on the first, third and fifth.
        /// </summary>
        public IObservable<System.Collections.Generic.IEnumerable<Models.Timesheet>> GetMyTimesheets(TimesheetStatus timesheetStatus)
        {
            // The status argument and the DateTime.Now readings are fixed when this method runs,
            // before any subscriber sees the list. Re-subscribing to the same observable therefore
            // does not pick up a different status or a newer time.
            return Observable.Return(
                new List<Models.Timesheet>
                {
                    new Models.Timesheet
                    {
                        // Status is the only field that depends on the caller. Everything else
                        // matches the record in the same position in GetAllTimesheets, including
                        // the date offset and whether overtime data is present.
                        Activity = new Activity
                        {
                            Code = "1", Description = "1 - OFFSHORE"
                        },
                        Location = new Location
                        {
                            Code = "SPT", Description = "SEPAT"
                        },
                        ProjectCode = "Sepat Project",
                        Shift = _shift,
                        Status = timesheetStatus,
                        TimesheetDate = DateTime.Now,
                        WorkedHoursFrom = new TimeSpan(6, 30, 0),
                        WorkedHoursTo = new TimeSpan(18, 30, 0),
                        IsOvertime = true,
                        OvertimeTypeCode = "OT1",
                        ActualOvertimeHoursFrom = new TimeSpan(6, 30, 0),
                        ActualOvertimeHoursTo = new TimeSpan(18, 30, 0),
                        OvertimeDescription = "Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua."
                    },
                    new Models.Timesheet
                    {
                        Activity = new Activity
                        {
                            Code = "1", Description = "1 - OFFSHORE"
                        },
                        Location = new Location
                        {
                            Code = "SPT", Description = "SEPAT"
                        },
                        ProjectCode = "Sepat Project",
                        Shift = _shift,
                        Status = timesheetStatus,
                        TimesheetDate = DateTime.Now.AddDays(-1),
                        WorkedHoursFrom = new TimeSpan(6, 30, 0),
                        WorkedHoursTo = new TimeSpan(18, 30, 0),
                        IsOvertime = false
                    },
                    new Models.Timesheet
                    {
                        Activity = new Activity
                        {
                            Code = "1", Description = "1 - OFFSHORE"
                        },
                        Location = new Location
                        {
                            Code = "SPT", Description = "SEPAT"
                        },
                        ProjectCode = "Sepat Project",
                        Shift = _shift,
                        Status = timesheetStatus,
                        TimesheetDate = DateTime.Now.AddDays(-2),
                        WorkedHoursFrom = new TimeSpan(6, 30, 0),
                        WorkedHoursTo = new TimeSpan(18, 30, 0),
                        IsOvertime = true,
                        OvertimeTypeCode = "OT1",
                        ActualOvertimeHoursFrom = new TimeSpan(6, 30, 0),
                        ActualOvertimeHoursTo = new TimeSpan(18, 30, 0),
                        OvertimeDescription = "Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua."
                    },
                    new Models.Timesheet
                    {
                        Activity = new Activity
                        {
                            Code = "1", Description = "1 - OFFSHORE"
                        },
                        Location = new Location
                        {
                            Code = "SPT", Description = "SEPAT"
                        },
                        ProjectCode = "Sepat Project",
                        Shift = _shift,
                        Status = timesheetStatus,
                        TimesheetDate = DateTime.Now.AddDays(-3),
                        WorkedHoursFrom = new TimeSpan(6, 30, 0),
                        WorkedHoursTo = new TimeSpan(18, 30, 0),
                        IsOvertime = false
                    },
                    new Models.Timesheet
                    {
                        Activity = new Activity
                        {
                            Code = "1", Description = "1 - OFFSHORE"
                        },
                        Location = new Location
                        {
                            Code = "SPT", Description = "SEPAT"
                        },
                        ProjectCode = "Sepat Project",
                        Shift = _shift,
                        Status = timesheetStatus,
                        TimesheetDate = DateTime.Now.AddDays(-4),
                        WorkedHoursFrom = new TimeSpan(6, 30, 0),
                        WorkedHoursTo = new TimeSpan(18, 30, 0),
                        IsOvertime = true,
                        OvertimeTypeCode = "OT1",
                        ActualOvertimeHoursFrom = new TimeSpan(6, 30, 0),
                        ActualOvertimeHoursTo = new TimeSpan(18, 30, 0),
                        OvertimeDescription = "Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua."
                    },
                });
        }

        /// <summary>
        /// Returns two records, both dated exactly with currentDate as passed. Since DateTime is a
        /// value type, the argument's time of day and Kind carry through unchanged, and no
        /// DateTime.Now call is made. Unlike the five-record lists, the Approved record here has no
        /// overtime and the Draft record carries it.
        /// </summary>
        public IObservable<System.Collections.Generic.IEnumerable<Models.Timesheet>> GetMyTimesheets(DateTime currentDate)
        {
            // Example: passing D 00:00 yields an Approved, non-overtime record and a Draft,
            // overtime record. Both have TimesheetDate D 00:00 and worked hours of 6:30 to 18:30,
            // and both reference the constructor's shift.
            return Observable.Return(
                new List<Models.Timesheet>
                {
                    new Models.Timesheet
                    {
                        // The first record sets IsOvertime to false and leaves OvertimeTypeCode,
                        // the actual overtime hours and OvertimeDescription unset.
                        Activity = new Activity
                        {
                            Code = "1", Description = "1 - OFFSHORE"
                        },
                        Location = new Location
                        {
                            Code = "SPT", Description = "SEPAT"
                        },
                        ProjectCode = "Sepat Project",
                        Shift = _shift,
                        Status = TimesheetStatus.Approved,
                        TimesheetDate = currentDate,
                        WorkedHoursFrom = new TimeSpan(6, 30, 0),
                        WorkedHoursTo = new TimeSpan(18, 30, 0),
                        IsOvertime = false
                    },
                    new Models.Timesheet
                    {
                        Activity = new Activity
                        {
                            Code = "1", Description = "1 - OFFSHORE"
                        },
                        Location = new Location
                        {
                            Code = "SPT", Description = "SEPAT"
                        },
                        ProjectCode = "Sepat Project",
                        Shift = _shift,
                        Status = TimesheetStatus.Draft,
                        TimesheetDate = currentDate,
                        WorkedHoursFrom = new TimeSpan(6, 30, 0),
                        WorkedHoursTo = new TimeSpan(18, 30, 0),
                        IsOvertime = true,
                        OvertimeTypeCode = "OT1",
                        ActualOvertimeHoursFrom = new TimeSpan(6, 30, 0),
                        ActualOvertimeHoursTo = new TimeSpan(18, 30, 0),
                        OvertimeDescription = "Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua."
                    }
                });
        }

        /// <summary>
        /// Returns two records, both dated with currentDate itself. No other days of that month are
        /// generated, and the argument is not checked against any range, so any DateTime is
        /// accepted and echoed back.
        /// </summary>
        public IObservable<System.Collections.Generic.IEnumerable<Models.Timesheet>> GetMyTimesheetsInAMonth(DateTime currentDate)
        {
            // Differs from GetMyTimesheets(DateTime) only in the second, overtime record. That
            // record sets OvertimeTypeCode and the actual overtime hours but not
            // OvertimeDescription, so the property keeps whatever default the model gives it.
            return Observable.Return(
                new List<Models.Timesheet>
                {
                    new Models.Timesheet
                    {
                        // Approved with IsOvertime set to false. The Draft record that follows is
                        // the one carrying the overtime type code and the 6:30 to 18:30 actual
                        // overtime range.
                        Activity = new Activity
                        {
                            Code = "1", Description = "1 - OFFSHORE"
                        },
                        Location = new Location
                        {
                            Code = "SPT", Description = "SEPAT"
                        },
                        ProjectCode = "Sepat Project",
                        Shift = _shift,
                        Status = TimesheetStatus.Approved,
                        TimesheetDate = currentDate,
                        WorkedHoursFrom = new TimeSpan(6, 30, 0),
                        WorkedHoursTo = new TimeSpan(18, 30, 0),
                        IsOvertime = false
                    },
                    new Models.Timesheet
                    {
                        Activity = new Activity
                        {
                            Code = "1", Description = "1 - OFFSHORE"
                        },
                        Location = new Location
                        {
                            Code = "SPT", Description = "SEPAT"
                        },
                        ProjectCode = "Sepat Project",
                        Shift = _shift,
                        Status = TimesheetStatus.Draft,
                        TimesheetDate = currentDate,
                        WorkedHoursFrom = new TimeSpan(6, 30, 0),
                        WorkedHoursTo = new TimeSpan(18, 30, 0),
                        IsOvertime = true,
                        OvertimeTypeCode = "OT1",
                        ActualOvertimeHoursFrom = new TimeSpan(6, 30, 0),
                        ActualOvertimeHoursTo = new TimeSpan(18, 30, 0),
                    }
                });
        }

        public IObservable<Models.Timesheet> GetNextTimesheet(Guid currentTimesheetId)
        {
            throw new NotImplementedException();
        }

        public IObservable<Models.Timesheet> GetPrevTimesheet(Guid currentTimesheetId)
        {
            throw new NotImplementedException();
        }

        public IObservable<string> SubmitTimesheet(Models.Timesheet timesheet)
        {
            throw new NotImplementedException();
        }

        public IObservable<IEnumerable<string>> SubmitTimesheets(IEnumerable<Models.Timesheet> timesheet)
        {
            throw new NotImplementedException();
        }

        public Task ValidateTimesheet(Models.Timesheet timesheet)
        {
            throw new NotImplementedException();
        }

        public void ValidateTimesheets(IEnumerable<Models.Timesheet> timesheets)
        {
            throw new NotImplementedException();
        }

        public IObservable<Unit> AddOfflineAttachments(string attachmentKey, IEnumerable<Attachment> attachments)
        {
            throw new NotImplementedException();
        }

        public IObservable<Unit> RemoveOfflineAttachments(string attachmentKey)
        {
            throw new NotImplementedException();
        }

        public IObservable<Unit> RemoveOfflineAttachment(string attachmentKey, string attachmentId)
        {
            throw new NotImplementedException();
        }

        public IObservable<System.Collections.Generic.IEnumerable<Attachment>> GetOnlineAttachments(string docRef, string docCode)
        {
            throw new NotImplementedException();
        }

        public IObservable<System.Collections.Generic.IEnumerable<Attachment>> GetOfflineAttachments(string attachmentKey)
        {
            throw new NotImplementedException();
        }

        public IObservable<Attachment> GetAttachmentDetail(long filePk)
        {
            throw new NotImplementedException();
        }

        public IObservable<Unit> RemoveOnlineAttachment(long filePk, string fileName)
        {
            throw new NotImplementedException();
        }

        public IObservable<Unit> SubmitAttachment(IEnumerable<StreamPart> streamParts, string docRef, string docCode)
        {
            throw new NotImplementedException();
        }
    }
}
