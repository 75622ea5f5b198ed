/*
 * Wraps one Timesheet for display in a list cell. The constructor copies its date, descriptions,
 * project and approver fields into strings, then assigns TimesheetStatus, whose setter derives an
 * icon file name, a colour and an upper-case label. ImageSource, StatusLabel and StatusColor raise
 * ReactiveUI change notifications, so bound views update whenever the status is reassigned.
 */
using System;
using MobileTimesheet.Commons.Extensions;
using MobileTimesheet.Models;
using MobileTimesheet.Models.Enums;
using ReactiveUI.Fody.Helpers;
using Xamarin.Forms;

namespace MobileTimesheet.Controls.ViewCells
{
    public class TimesheetViewModel : ReactiveUI.ReactiveObject
    {
        private readonly ColorTypeConverter _colorTypeConverter;
        private TimesheetStatus _timesheetStatus;

        public TimesheetViewModel(Timesheet timesheet)
        {
            Timesheet = timesheet;
            // Invariant culture keeps the month abbreviation independent of the device language.
            // The pattern gives a two-digit day, a three-letter month and a four-digit year.
            TimesheetDate = timesheet.TimesheetDate.ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // A missing Activity, Location or Shift yields a null string instead of an exception.
            Activity = timesheet.Activity?.Description;
            Location = timesheet.Location?.Description;
            ShiftLabel = timesheet.Shift?.Description;
            Project = timesheet.ProjectName;
            App1PostID = timesheet.App1PostID;
            App1Name = timesheet.App1Name;
            App2PostID = timesheet.App2PostID;
            App2Name = timesheet.App2Name;
            // This goes through the setter, so the icon, colour and label are filled here.
            // Timesheet must be assigned first because the setter reads Timesheet.TimesheetColor.
            TimesheetStatus = timesheet.Status;

            IsVerified = timesheet.IsVerified;

            _colorTypeConverter = new ColorTypeConverter();
        }

        public Timesheet Timesheet { get; }
        public string TimesheetDate { get; }
        public string Activity { get; }
        public string Location { get; }
        public string ShiftLabel { get; }
        public string Project { get; }

        public string App1PostID { get; set; }
        public string App1Name { get; set; }

        public string App2PostID { get; set; }
        public string App2Name { get; set; }

        public bool IsVerified { get; set; }

        public TimesheetStatus TimesheetStatus
        {
            get => _timesheetStatus;
            set
            {
                _timesheetStatus = value;
                // Several statuses share an icon. A value matching no case leaves ImageSource at
                // its previous value.
                switch (value)
                {
                    case TimesheetStatus.Draft:
                        ImageSource = "ic_draft.png";
                        break;
                    case TimesheetStatus.Confirmed:
                        ImageSource = "ic_confirm.png";
                        break;
                    case TimesheetStatus.Approved:
                        ImageSource = "ic_lock.png";
                        break;
                    case TimesheetStatus.FIRST_PARTY_REJECTED:
                    case TimesheetStatus.SECOND_PARTY_REJECTED:
                    case TimesheetStatus.INVOICED:
                        ImageSource = "ic_lock.png";
                        break;
                    case TimesheetStatus.Cancelled:
                    case TimesheetStatus.RETURN_TO_DRAFT:
                    case TimesheetStatus.INVALID:
                        ImageSource = "ic_draft.png";
                        break;
                }

                // The colour is read from the wrapped timesheet, not derived from value.
                StatusColor = Timesheet.TimesheetColor;
                StatusLabel = value.GetDescription().ToUpperInvariant();
            }
        }

        [Reactive] public string ImageSource { get; private set; }
        [Reactive] public string StatusLabel { get; private set; }
        [Reactive] public string StatusColor { get; private set; }
    }
}
