namespace MobileTimesheet.Modules.Timesheets
{
    using MobileTimesheet.Commons.Extensions;
    using MobileTimesheet.Models;
    using MobileTimesheet.Models.Enums;
    using MobileTimesheet.Services.Timesheet;
    using ReactiveUI;
    using Sextant;
    using Splat;
    using System;
    using System.Globalization;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reactive.Threading.Tasks;

    /// <summary>
    /// Copy timesheet view model.
    /// </summary>
    public class CopyTimesheetViewModel : BaseViewModel
    {
        #region constants

        /// <summary>
        /// This uses a dot separator, so 9:30 is shown as "09.30".
        /// </summary>
        private const string TimeFormatter = "HH.mm";
        private const string DateFormatter = "dd MMMM yyyy";

        #endregion

        #region services

        private readonly ITimesheetService _timesheetService;

        #endregion

        #region properties

        /// <inheritdoc/>
        public override string Id => "Copy Timesheet";

        /// <summary>Gets or sets the timesheet identifier.</summary>
        /// <value>The timesheet identifier.</value>
        public int? TimesheetId { get; set; }

        /// <summary>Gets or sets the copy date from.</summary>
        /// <value>The copy date from.</value>
        public DateTime CopyDateFrom { get; set; }

        /// <summary>Gets or sets the copy date to.</summary>
        /// <value>The copy date to.</value>
        public DateTime CopyDateTo { get; set; }

        /// <summary>Gets the status.</summary>
        /// <value>The status.</value>
        public string Status { get; }

        /// <summary>Gets or sets the cancel remarks.</summary>
        /// <value>The cancel remarks.</value>
        public string CancelRemarks { get; set; }

        /// <summary>Gets or sets the approver comments.</summary>
        /// <value>The approver comments.</value>
        public string ApproverComments { get; set; }

        /// <summary>Gets the date.</summary>
        /// <value>The date.</value>
        public string Date { get; }

        /// <summary>Gets the project.</summary>
        /// <value>The project.</value>
        public string Project { get; }

        /// <summary>Gets the approver1.</summary>
        /// <value>The approver1.</value>
        public string Approver1 { get; }

        /// <summary>Gets the approver2.</summary>
        /// <value>The approver2.</value>
        public string Approver2 { get; }

        /// <summary>Gets the location.</summary>
        /// <value>The location.</value>
        public string Location { get; }

        /// <summary>Gets the activity.</summary>
        /// <value>The activity.</value>
        public string Activity { get; }

        /// <summary>Gets the shift.</summary>
        /// <value>The shift.</value>
        public string Shift { get; }

        /// <summary>Gets a value indicating whether this instance is training meeting visible.</summary>
        /// <value><c>true</c> if this instance is training meeting visible; otherwise, <c>false</c>.</value>
        public bool IsTrainingMeetingVisible { get; }

        /// <summary>Gets the training meeting description.</summary>
        /// <value>The training meeting description.</value>
        public string TrainingMeetingDescription { get; }

        /// <summary>Gets the worked hours from.</summary>
        /// <value>The worked hours from.</value>
        public string WorkedHoursFrom { get; }

        /// <summary>Gets the worked hours to.</summary>
        /// <value>The worked hours to.</value>
        public string WorkedHoursTo { get; }

        /// <summary>Gets or sets a value indicating whether this instance is worked hours next day.</summary>
        /// <value><c>true</c> if this instance is worked hours next day; otherwise, <c>false</c>.</value>
        public bool IsWorkedHoursNextDay { get; set; }

        /// <summary>Gets a value indicating whether this instance is overtime.</summary>
        /// <value><c>true</c> if this instance is overtime; otherwise, <c>false</c>.</value>
        public bool IsOvertime { get; }

        /// <summary>Gets or sets the type of the overtime.</summary>
        /// <value>The type of the overtime.</value>
        public string OvertimeType { get; set; }

        /// <summary>Gets the actual overtime hours from.</summary>
        /// <value>The actual overtime hours from.</value>
        public string ActualOvertimeHoursFrom { get; }

        /// <summary>Gets the actual overtime hours to.</summary>
        /// <value>The actual overtime hours to.</value>
        public string ActualOvertimeHoursTo { get; }

        /// <summary>Gets a value indicating whether this instance is add one day.</summary>
        /// <value><c>true</c> if this instance is add one day; otherwise, <c>false</c>.</value>
        public bool IsAddOneDay { get; }

        /// <summary>Gets the total overtime hours.</summary>
        /// <value>The total overtime hours.</value>
        public string TotalOvertimeHours { get; }

        /// <summary>Gets the total approved overtime hours.</summary>
        /// <value>The total approved overtime hours.</value>
        public string TotalApprovedOvertimeHours { get; }

        /// <summary>Gets the overtime description.</summary>
        /// <value>The overtime description.</value>
        public string OvertimeDescription { get; }

        /// <summary>Gets a value indicating whether this instance is already request to cancel.</summary>
        /// <value><c>true</c> if this instance is already request to cancel; otherwise, <c>false</c>.</value>
        public bool IsAlreadyRequestToCancel { get; }

        /// <summary>Gets a value indicating whether this instance is verified.</summary>
        /// <value><c>true</c> if this instance is verified; otherwise, <c>false</c>.</value>
        public bool IsVerified { get; }

        /// <summary>Gets the save.</summary>
        /// <value>The save.</value>
        public ReactiveCommand<Unit, Unit> Save { get; }

        #endregion

        #region ctor

        /// <summary>Initializes a new instance of the <see cref="CopyTimesheetViewModel"/> class.</summary>
        /// <param name="timesheet">The timesheet.</param>
        /// <param name="navigationService">The navigation service.</param>
        /// <param name="timesheetService">The timesheet service.</param>
        public CopyTimesheetViewModel(Timesheet timesheet, IParameterViewStackService navigationService = null,
            ITimesheetService timesheetService = null) : base(navigationService)
        {
            // The injected service is used when one is given. Otherwise it is resolved from the
            // Splat locator, which must have ITimesheetService registered before this view model
            // is created.
            _timesheetService = timesheetService ?? Locator.Current.GetService<ITimesheetService>();

            // The copies are made from this instance during Save. The display properties below are
            // read once here and are not refreshed if SourceTimesheet changes later.
            SourceTimesheet = timesheet;

            Save = ReactiveCommand.CreateFromTask(async () =>
            {
                // The interaction is only subscribed to, not awaited, so saving begins straight
                // away. This line runs before the range check, so a reversed range still shows the
                // loading indicator before the error is raised.
                Interactions.LoadingStarted.Handle(Unit.Default).Subscribe();

                // Dates are compared by day only, so a range whose end time of day is earlier than
                // its start time still copies when both fall on the same day. A reversed range
                // throws before anything is saved, and the message is reported through
                // ThrownExceptions.
                if (CopyDateFrom.Date <= CopyDateTo.Date)
                {
                    // The range includes both ends. For example, 1 to 3 March adds three entries,
                    // one per day. The entries are added one at a time, so a failure partway
                    // through leaves the earlier days already saved.
                    for (var dt = CopyDateFrom.Date; dt <= CopyDateTo.Date; dt = dt.AddDays(1))
                    {
                        var tm = SourceTimesheet.CopyTo(dt);

                        if (tm != null)
                        {
                            // The chained assignment sets DetailPk, OvertimePk and then Pk to
                            // zero. This is so each copy is sent to AddTimesheet as a new entry
                            // rather than carrying the source entry's keys.
                            var v = tm.DetailPk = tm.OvertimePk = 0;
                            tm.Pk = v;
                        }

                        // This line is outside the null check, so a null result from CopyTo is
                        // still passed to AddTimesheet.
                        await _timesheetService.AddTimesheet(tm);
                    }
                }
                else
                    throw new Exception($"Copy To value must be earlier than or equals to Until value");

                // This is reached only when every day is saved. After an exception,
                // LoadingFinished is never raised from here, and ending the indicator is left to
                // the LoadingError handler.
                Interactions.LoadingFinished.Handle(Unit.Default).Subscribe();
            });

            //exception handling
            Save.ThrownExceptions.SelectMany(ex => Interactions.LoadingError.Handle(ex)).Subscribe();

            //navigate to root page if saved
            Save.SelectMany(x => NavigationService.PopToRootPage(true)).Subscribe();

            //load property from parameter
            Status = timesheet.Status.GetDescription().ToUpperInvariant();
            CancelRemarks = timesheet.CancelRemark;
            ApproverComments = timesheet.ApproverComment;
            // The invariant culture fixes the month names in English whatever the device culture
            // is. For example, "05 March 2024".
            Date = timesheet.TimesheetDate.ToString(DateFormatter, CultureInfo.InvariantCulture);
            Project = timesheet.ProjectName?.ToUpperInvariant();
            Location = timesheet.Location?.Description?.ToUpperInvariant();
            // The null check covers Activity but not its Description, so an Activity with a null
            // Description throws here.
            Activity = timesheet.Activity?.Description.ToUpperInvariant();
            // Unlike Location and Activity, Shift is read without a null check, so the timesheet
            // passed in must have a Shift.
            Shift = timesheet.Shift.Description;
            // The approver's name is preferred. The post ID is shown only when the name is null or
            // empty.
            Approver1 = !string.IsNullOrEmpty(timesheet.App1Name) ? timesheet.App1Name : timesheet.App1PostID;
            Approver2 = !string.IsNullOrEmpty(timesheet.App2Name) ? timesheet.App2Name : timesheet.App2PostID;
            IsTrainingMeetingVisible = timesheet.IsTrainingMeetingVisible;
            TrainingMeetingDescription = timesheet.TrainingOrMeetingDescription;
            WorkedHoursFrom = timesheet.WorkedHoursFrom.ToTimeString(TimeFormatter);
            WorkedHoursTo = timesheet.WorkedHoursTo.ToTimeString(TimeFormatter);
            IsWorkedHoursNextDay = timesheet.IsWorkedHoursNextDay;
            IsOvertime = timesheet.IsOvertime;
            OvertimeType = timesheet.OvertimeTypeName;
            ActualOvertimeHoursFrom = timesheet.ActualOvertimeHoursFrom.ToTimeString(TimeFormatter);
            ActualOvertimeHoursTo = timesheet.ActualOvertimeHoursTo.ToTimeString(TimeFormatter);
            IsAddOneDay = timesheet.IsAddOneDay;
            TotalOvertimeHours = timesheet.TotalActualOvertimeHours;
            // A missing approved total is shown as "00.00", which matches the HH.mm style used for
            // times. A missing actual total on the line above stays null.
            TotalApprovedOvertimeHours = timesheet.TotalApprovedOvertimeHours ?? "00.00";
            OvertimeDescription = timesheet.OvertimeDescription;
        }

        #endregion

        #region datas

        /// <summary>Gets the source timesheet.</summary>
        /// <value>The source timesheet.</value>
        public Timesheet SourceTimesheet { get; private set; }

        #endregion
        #region validations

        /// <summary>Validates the required fields.</summary>
        /// <param name="timesheet">The timesheet.</param>
        /// <exception cref="System.InvalidProgramException">Please fill all required fields</exception>
        private void ValidateRequiredFields(Timesheet timesheet)
        {
            // Each check only clears isValid and none returns early, so all checks run before the
            // single throw. A date left at DateTime.MinValue counts as missing.
            var isValid = timesheet.TimesheetDate > DateTime.MinValue;
            if (string.IsNullOrEmpty(timesheet.ProjectCode))
                isValid = false;
            // A null Location or Activity and an empty code are treated the same, as a missing
            // required field.
            if (timesheet.Location == null || string.IsNullOrEmpty(timesheet.Location.Code))
                isValid = false;
            if (timesheet.Activity == null || string.IsNullOrEmpty(timesheet.Activity.Code))
                isValid = false;
            if (timesheet.Shift == null || string.IsNullOrEmpty(timesheet.Shift.Code))
                isValid = false;

            // The exception type is InvalidProgramException, and its message is the one shown to
            // the user.
            if (!isValid)
                throw new InvalidProgramException("Please fill all required fields");
        }

        #endregion
    }
}
