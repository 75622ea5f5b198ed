/*
 * Holds one day's timesheet as the app edits it: backend keys, the picked catalog entries, worked
 * hours, overtime and approval state. TimesheetColor and IsTrainingMeetingVisible are worked out
 * from Status and Activity on each read, so they stay in step without being stored.
 * IsTrainingMeetingVisible is a case-insensitive substring match, so "Project Meeting" gives true,
 * and a null Activity or Description gives false. CopyTo clones a day into a new draft for another
 * date. The nested TimeSheet_Overtime raises PropertyChanged from its bindable setters, so list
 * rows follow edits to an overtime record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MobileTimesheet.Models.Enums;

namespace MobileTimesheet.Models
{
    /// <summary>
    /// One day's timesheet: worked hours, the project, activity, location and shift it was for,
    /// its approvers and its overtime records.
    /// </summary>
    public class Timesheet
    {
        /// <summary>
        /// Id is a Guid made on the device, and CopyTo makes a fresh one. It is separate from the
        /// nullable long keys Pk, DetailPk and OvertimePk.
        /// </summary>
        public Guid Id { get; set; }
        public long? Pk { get; set; }
        public long? DetailPk { get; set; }
        public long? OvertimePk { get; set; }
        public DateTime TimesheetDate { get; set; }
        public string ProjectCode { get; set; }
        public string ProjectName { get; set; }
        public string App1PostID { get; set; }
        public string App2PostID { get; set; }
        public string App1Name { get; set; }
        public string App2Name { get; set; }
        public Location Location { get; set; }
        public Activity Activity { get; set; }
        public Shift Shift { get; set; }
        public TimesheetStatus Status { get; set; }
        public TimeSpan WorkedHoursFrom { get; set; }
        public TimeSpan WorkedHoursTo { get; set; }
        /// <summary>
        /// The two spans hold only times of day, so a separate flag is needed when the end falls on
        /// the next day, as 22:00 to 06:00 would.
        /// </summary>
        public bool IsWorkedHoursNextDay { get; set; }
        public bool IsOvertime { get; set; }
        public string OvertimeTypeCode { get; set; }
        public string OvertimeTypeName { get; set; }
        public string OvertimeDescription { get; set; }
        public TimeSpan ActualOvertimeHoursFrom { get; set; }
        public TimeSpan ActualOvertimeHoursTo { get; set; }
        public bool IsAddOneDay { get; set; }
        public string TotalActualOvertimeHours { get; set; }
        public string TotalApprovedOvertimeHours { get; set; }
        public List<TimeSheet_Overtime> Overtimes { get; set; } = new List<TimeSheet_Overtime>();
        public string TrainingOrMeetingDescription { get; set; }
        public string CancelRemark { get; set; }
        public string ApproverComment { get; set; }
        public string DocumentReference { get; set; }
        public bool IsVerified { get; set; }
        public bool IsAlreadyRequestToCancel { get; set; }

        /// <summary>
        /// Training and meeting activities carry a description of their own.
        /// </summary>
        public bool IsTrainingMeetingVisible =>
            Activity?.Description?.IndexOf("TRAINING", StringComparison.OrdinalIgnoreCase) >= 0 ||
            Activity?.Description?.IndexOf("MEETING", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// The status colour shown in lists and on the calendar (see the legend).
        /// </summary>
        public string TimesheetColor
        {
            get
            {
                // Statuses fall into five colours. Approved, confirmed and invoiced share one. The
                // rejected, declined and failed states share a second. Cancelled and
                // cancellation-requested share a third. Draft, updated and returned-to-draft share
                // a fourth. Any other status goes to the default.
                switch (Status)
                {
                    case TimesheetStatus.Approved:
                    case TimesheetStatus.Confirmed:
                    case TimesheetStatus.INVOICED:
                        return "#4CAF50";
                    case TimesheetStatus.Rejected:
                    case TimesheetStatus.FIRST_PARTY_REJECTED:
                    case TimesheetStatus.SECOND_PARTY_REJECTED:
                    case TimesheetStatus.Declined:
                    case TimesheetStatus.Failed:
                        return "#F44336";
                    case TimesheetStatus.Cancelled:
                    case TimesheetStatus.CancellationRequested:
                        return "#FF9800";
                    case TimesheetStatus.Draft:
                    case TimesheetStatus.Updated:
                    case TimesheetStatus.RETURN_TO_DRAFT:
                        return "#9E9E9E";
                    default:
                        return "#2196F3";
                }
            }
        }

        /// <summary>
        /// A new draft for another day with the same details; the caller clears the keys.
        /// </summary>
        public Timesheet CopyTo(DateTime date)
        {
            // MemberwiseClone is shallow. Location, Activity and Shift stay the same objects as
            // the original's, and Pk, DetailPk, OvertimePk, IsVerified and the approver fields
            // carry over unchanged.
            var copy = (Timesheet)MemberwiseClone();
            copy.Id = Guid.NewGuid();
            copy.TimesheetDate = date;
            copy.Status = TimesheetStatus.Draft;
            // The copy gets a new list, so adding or removing overtimes on it leaves the
            // original's list alone. Both lists still hold the same TimeSheet_Overtime objects. A
            // null list on the source gives an empty one.
            copy.Overtimes = new List<TimeSheet_Overtime>(Overtimes ?? new List<TimeSheet_Overtime>());
            // The approver comment, cancel remark and document reference belong to the original
            // day, so the new draft starts without them.
            copy.CancelRemark = copy.ApproverComment = copy.DocumentReference = null;
            copy.IsAlreadyRequestToCancel = false;
            return copy;
        }

        /// <summary>
        /// One overtime record of the day; its row in the list follows its values and the edit
        /// state.
        /// </summary>
        public class TimeSheet_Overtime : INotifyPropertyChanged
        {
            /// <summary>
            /// Each row starts white, with its edit and delete actions shown.
            /// </summary>
            private Xamarin.Forms.Color _backGroundColor = Xamarin.Forms.Color.White;
            private bool _isEditVisible = true;
            private bool _isDeleteVisible = true;
            private string _overtimeTypeName;
            private string _overtimeDescription;
            private TimeSpan _actualOvertimeHoursFrom;
            private TimeSpan _actualOvertimeHoursTo;
            private string _totalActualOvertimeHours;

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// OvertimePk, OvertimeTypeCode and IsAddOneDay are plain auto-properties. Changing
            /// them raises no PropertyChanged, so a bound row won't update for them.
            /// </summary>
            public long? OvertimePk { get; set; }
            public string OvertimeTypeCode { get; set; }
            public string OvertimeTypeName { get => _overtimeTypeName; set => Set(ref _overtimeTypeName, value); }
            public string OvertimeDescription { get => _overtimeDescription; set => Set(ref _overtimeDescription, value); }
            public TimeSpan ActualOvertimeHoursFrom { get => _actualOvertimeHoursFrom; set => Set(ref _actualOvertimeHoursFrom, value); }
            public TimeSpan ActualOvertimeHoursTo { get => _actualOvertimeHoursTo; set => Set(ref _actualOvertimeHoursTo, value); }
            public bool IsAddOneDay { get; set; }
            public string TotalActualOvertimeHours { get => _totalActualOvertimeHours; set => Set(ref _totalActualOvertimeHours, value); }

            public Xamarin.Forms.Color BackGroundColor { get => _backGroundColor; set => Set(ref _backGroundColor, value); }
            public bool IsEditVisible { get => _isEditVisible; set => Set(ref _isEditVisible, value); }
            public bool IsDeleteVisible { get => _isDeleteVisible; set => Set(ref _isDeleteVisible, value); }

            /// <summary>
            /// Stores the value and raises PropertyChanged under the calling property's name, which
            /// CallerMemberName fills in. There is no equality check, so assigning the same value
            /// again still raises the event.
            /// </summary>
            private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
