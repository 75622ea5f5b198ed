/*
 * Holds the display data for one timesheet row with a check box. The Check command copies its
 * argument into IsChecked. Assigning TimesheetStatus fills StatusLabel and StatusColor, which the
 * Reactive attribute makes raise change notifications.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using MobileTimesheet.Commons.Extensions;
using MobileTimesheet.Modules;
using MobileTimesheet.Models;
using MobileTimesheet.Models.Enums;

namespace MobileTimesheet.Controls.ViewCells
{
    public class CheckBoxTimesheetViewModel : BaseViewModel
    {
        public CheckBoxTimesheetViewModel() : base()
        {
            // The command's bool parameter becomes IsChecked, so a bound check box can push its
            // new state through Check; the Unit result carries no value.
            Check = ReactiveCommand.Create<bool, Unit>((isChecked) =>
            {
                IsChecked = isChecked;
                return Unit.Default;
            });
        }

        public override string Id => "CheckBox Timesheet";        

        [Reactive]
        public bool IsChecked { get; set; }

        public Timesheet Timesheet { get; set; }

        public string TimesheetDate { get; set; }

        public string Activity { get; set; }

        public string Project { get; set; }

        public string ShiftLabel { get; set; }

        public string Location { get; set; }

        private TimesheetStatus _timesheetStatus;

        public TimesheetStatus TimesheetStatus
        {
            get => _timesheetStatus;
            set
            {
                _timesheetStatus = value;
                // Timesheet must be assigned before this setter runs, because the color is read
                // from it rather than from the new status value.
                StatusColor = Timesheet.TimesheetColor;
                StatusLabel = value.GetDescription().ToUpperInvariant();
            }
        }

        public ReactiveCommand<bool, Unit> Check { get; }

        [Reactive]
        public string StatusLabel { get; private set; }

        [Reactive]
        public string StatusColor { get; private set; }
    }
}
