/*
 * Drives the form that adds a day's timesheet draft or edits a saved one. Service commands fill
 * the project, location, shift, supervisor and overtime-type pickers. Reactive subscriptions chain
 * the pickers: a project sets its activities, and a shift sets the worked hours and reloads the
 * overtime types. Fields that remember previous codes let each picker reselect its value when a
 * new list arrives. Overtime records are built in a local collection through the OT commands and
 * checked by ValidateOvertime. Save and Submit both go through SaveDraft, which validates, builds
 * the timesheet, stores it and caches its attachments under a key taken from the draft.
 */
using Acr.UserDialogs;
using AutoMapper;
using MobileTimesheet.Commons.Extensions;
using MobileTimesheet.Helper;
using MobileTimesheet.Models;
using MobileTimesheet.Models.Enums;
using MobileTimesheet.Models.Exceptions;
using MobileTimesheet.Services.Calendar;
using MobileTimesheet.Services.Timesheet;
using MobileTimesheet.Services.Timesheet.Overtime;
using MobileTimesheet.Services.Timesheet.Project;
using MobileTimesheet.Services.Timesheet.Shift;
using MobileTimesheet.Services.Timesheet.Supervisor;
using Plugin.Media;
using Plugin.Media.Abstractions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Rg.Plugins.Popup.Extensions;
using Sextant;
using Splat;
using Syncfusion.SfCalendar.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Location = MobileTimesheet.Models.Location;
using TimeSheet_Overtime = MobileTimesheet.Models.Timesheet.TimeSheet_Overtime;

namespace MobileTimesheet.Modules.Timesheets
{
    public class AddTimesheetViewModel : BaseViewModel
    {
        /// <summary>
        /// True when the constructor gets an existing timesheet. It chooses between EditTimesheet
        /// and AddTimesheet in SaveDraft and is the can-execute value of Delete and CopyTimesheet.
        /// </summary>
        public bool IsInEditMode { get; }
        public bool OvertimeSwitchIsBusy { get; set; }
        public bool ChangeShiftIsBusy { get; set; }

        public override string Id => "Add Timesheet";

        /// <summary>
        /// Set once in the constructor to one month before today, so the allowed range does not
        /// move while the page stays open.
        /// </summary>
        public DateTime MinimumDate { get; }
        public DateTime MaximumDate { get; }

        [Reactive]
        public DateTime SelectedDate { get; set; }

        /// <summary>
        /// Its results fill Projects and reselect the current or saved project by code; errors go
        /// to the shared loading-error interaction.
        /// </summary>
        public ReactiveCommand<Unit, IList<Project>> GetProjects { get; }

        [Reactive]
        public List<Project> Projects { get; private set; }

        [Reactive]
        [Required(ErrorMessage = "Project is required.")]
        public Project SelectedProject { get; set; }

        public ReactiveCommand<Unit, IList<Location>> GetLocations { get; }

        [Reactive]
        public List<Location> Locations { get; private set; }

        [Reactive]
        public Location SelectedLocation { get; set; }

        [Reactive]
        public List<Activity> Activities { get; private set; }

        [Reactive]
        public Activity SelectedActivity { get; set; }

        public ReactiveCommand<Unit, IList<Shift>> GetShifts { get; }

        [Reactive]
        public List<Shift> Shifts { get; private set; }

        [Reactive]
        public Shift SelectedShift { get; set; }

        public ReactiveCommand<Unit, IList<Supervisor>> GetSupervisors { get; }

        [Reactive]
        public List<Supervisor> Supervisors { get; private set; }

        /// <summary>
        /// Holds only the supervisors whose AppType is 1; FilteredApprover2 holds those of AppType
        /// 2.
        /// </summary>
        [Reactive]
        public List<Supervisor> FilteredApprover1 { get; private set; }

        [Reactive]
        public List<Supervisor> FilteredApprover2 { get; private set; }

        /// <summary>
        /// Holds the last non-null approver post id, starting from the saved timesheet's. It lets a
        /// reloaded supervisor list pick the same approver again.
        /// </summary>
        private string prevSelectedApp1PostID { get; set; }
        private string prevSelectedApp2PostID { get; set; }
        /// <summary>
        /// Holds the last non-null overtime type code, so a reloaded type list for a new shift
        /// reselects it when the code is present.
        /// </summary>
        private string prevSelectedOvertimeTypeCode { get; set; }

        [Reactive]
        public Supervisor SelectedApprover1 { get; private set; }

        [Reactive]
        public Supervisor SelectedApprover2 { get; private set; }

        /// <summary>
        /// Derived from SelectedActivity through Timesheet.IsTrainingMeetingVisible. It decides
        /// whether the training description is checked and saved.
        /// </summary>
        public bool IsTrainingOrMeeting => _isTrainingOrMeeting.Value;
        readonly ObservableAsPropertyHelper<bool> _isTrainingOrMeeting;

        [Reactive]
        public string TrainingOrMeetingDescription { get; set; }

        [Reactive]
        public TimeSpan WorkedHoursFrom { get; set; }

        [Reactive]
        public TimeSpan WorkedHoursTo { get; set; }

        [Reactive]
        public bool IsWorkedHoursNextDay { get; set; }

        [Reactive]
        public bool IsOvertimeSwitchEnabled { get; set; }

        /// <summary>
        /// This is the flag that validation and CreateTimesheet read. It follows IsOvertimeToggled
        /// through a subscription in the constructor.
        /// </summary>
        [Reactive]
        public bool IsOvertime { get; set; }

        [Reactive]
        public bool IsOvertimeToggled { get; set; }

        /// <summary>
        /// Holds the overtime records of the day. CurrentEditOverTime points, by reference, at the
        /// record loaded into the editor; when it is null, the next OT save adds a record.
        /// </summary>
        [Reactive]
        public ObservableCollection<TimeSheet_Overtime> OverTimes { get; set; }
        public TimeSheet_Overtime CurrentEditOverTime { get; set; }

        public ReactiveCommand<Unit, IList<Overtime>> GetOvertimeTypes { get; }

        [Reactive]
        public List<Overtime> OvertimeTypes { get; private set; }

        /// <summary>
        /// Takes a shift and loads that shift's overtime types. Only this command's results reach
        /// OvertimeTypes.
        /// </summary>
        private readonly ReactiveCommand<Shift, IList<Overtime>> _getOvertimesFromShift;
        [Reactive]
        public Overtime SelectedOvertimeType { get; set; }

        [Reactive]
        public TimeSpan OvertimeHoursFrom { get; set; }

        [Reactive]
        public TimeSpan OvertimeHoursTo { get; set; }

        [Reactive]
        public bool IsAddOneDay { get; set; }

        [Reactive]
        public bool IsOvertimeEnabled { get; set; }

        /// <summary>
        /// An "h.mm" string computed from the overtime editor fields. It is copied into each saved
        /// overtime record.
        /// </summary>
        public string TotalActualOvertimeHours => _totalActualOvertimeHours.Value;
        private readonly ObservableAsPropertyHelper<string> _totalActualOvertimeHours;

        [Reactive]
        public string OvertimeDescription { get; set; }

        [Reactive]
        public bool IsBusy { get; private set; }

        /// <summary>
        /// Label of the OT save button: "Add OT" while adding and "Update" while a record is being
        /// edited.
        /// </summary>
        [Reactive]
        public string SaveOTText { get; set; }

        [Reactive]
        public bool IsCancelOTVisible { get; set; }

        /// <summary>
        /// Upper-case description of the saved status. It stays null for a new draft.
        /// </summary>
        public string Status { get; set; }

        public int PrevSelectedShiftIndex { get; set; }

        public bool IsTriggerFromShiftChange { get; set; }

        /// <summary>
        /// Remarks is a plain property that is set only while the edit data is filled in the
        /// constructor, so this value is fixed before any binding reads it.
        /// </summary>
        public bool IsRemarksVisible => !string.IsNullOrEmpty(Remarks);

        public bool IsApproverCommentsVisible => !string.IsNullOrEmpty(ApproverComments);

        public string Remarks { get; set; }

        public string ApproverComments { get; set; }

        public ReactiveCommand<Unit, Unit> Save { get; }

        public ReactiveCommand<Unit, Unit> Delete { get; }

        public ReactiveCommand<Unit, Unit> Confirm { get; }

        public ReactiveCommand<Unit, Unit> Submit { get; }

        public ReactiveCommand<Unit, Timesheet> GoToPrevDetail { get; }
        public ReactiveCommand<Unit, Timesheet> GoToNextDetail { get; }

        public ReactiveCommand<Unit, Unit> LoadAttachmentsCommand { get; }
        public ReactiveCommand<Unit, Unit> OpenMenuCommand { get; }
        public ReactiveCommand<Attachment, Unit> DeleteAttachmentCommand { get; }
        public ReactiveCommand<Unit, Unit> CopyTimesheet { get; }
        /// <summary>
        /// Filled from SelectedShift: true for a missing shift or a working-day shift, while
        /// _isLocked is false.
        /// </summary>
        [ObservableAsProperty]
        public bool CanEditWorkingHour { get; }

        public Interaction<SubmitTimesheetException, bool> DeleteTimesheetInteraction { get; }

        /// <summary>
        /// The helper is assigned late in the constructor, so the null check makes reads made
        /// before that return false instead of throwing.
        /// </summary>
        readonly ObservableAsPropertyHelper<bool> _canAddOvertime;
        public bool CanAddOvertime
        {
            get
            {
                if (_canAddOvertime == null) { return false; }

                return _canAddOvertime.Value;
            }
        }

        [Reactive]
        public ObservableCollection<Attachment> Attachments { get; private set; }

        /// <summary>
        /// Key under which offline copies of the attachments are stored. It is null for a new draft
        /// until its first save; SaveDraft then sets it from the saved draft.
        /// </summary>
        private string attachmentKey { get; set; }

        readonly IUserDialogs _userDialogs;
        readonly ICalendarService _calendarService;
        readonly ITimesheetService _timesheetService;
        readonly IShiftService _shiftService;
        readonly IProjectService _projectService;
        readonly IOvertimeService _overtimeService;
        readonly ISupervisorService _supervisorService;

        /// <summary>
        /// One-shot flag consumed by the first non-null shift; in edit mode it stops that shift
        /// from overwriting the saved worked hours.
        /// </summary>
        bool isFirstTimeProcessing = false;

        /// <summary>
        /// Read by CanAddOvertime and CanEditWorkingHour. The constructor does not assign it, so it
        /// stays false.
        /// </summary>
        readonly bool _isLocked = false;

        /// <summary>
        /// A given timesheet opens the form in edit mode; without one a new draft is made for the
        /// selected date. Services not passed in come from the Splat locator.
        /// </summary>
        public AddTimesheetViewModel(DateTime selectedDate,
                                     Timesheet timesheet = null,
                                     IParameterViewStackService navigationService = null,
                                     ITimesheetService timesheetService = null,
                                     IProjectService projectService = null,
                                     ICalendarService calendarService = null,
                                     IShiftService shiftService = null,
                                     IOvertimeService overtimeService = null,
                                     ISupervisorService supervisorService = null,
                                     IUserDialogs userDialogs = null) : base(navigationService)
        {
            _timesheetService = timesheetService ?? Locator.Current.GetService<ITimesheetService>();
            _projectService = projectService ?? Locator.Current.GetService<IProjectService>();
            _calendarService = calendarService ?? Locator.Current.GetService<ICalendarService>();
            _shiftService = shiftService ?? Locator.Current.GetService<IShiftService>();
            _overtimeService = overtimeService ?? Locator.Current.GetService<IOvertimeService>();
            _supervisorService = supervisorService ?? Locator.Current.GetService<ISupervisorService>();
            _userDialogs = userDialogs ?? Locator.Current.GetService<IUserDialogs>();

            IsInEditMode = timesheet != null;
            // In edit mode the first shift chosen is the saved one, whose hours are kept.
            isFirstTimeProcessing = IsInEditMode;
            // A one-month window ending today; the date picker binds to these limits.
            MinimumDate = DateTime.Today.AddMonths(-1);
            MaximumDate = DateTime.Today;
            SelectedDate = selectedDate;
            PrevSelectedShiftIndex = -1;
            SaveOTText = "Add OT";
            OverTimes = new ObservableCollection<TimeSheet_Overtime>();
            Attachments = new ObservableCollection<Attachment>();
            DeleteTimesheetInteraction = new Interaction<SubmitTimesheetException, bool>();
            // Seeded from the saved timesheet, so the first supervisor and overtime-type loads
            // reselect the saved values. For a new draft they are null and nothing is preselected.
            prevSelectedApp1PostID = timesheet?.App1PostID;
            prevSelectedApp2PostID = timesheet?.App2PostID;
            prevSelectedOvertimeTypeCode = timesheet?.OvertimeTypeCode;
            // Runs before any subscription below exists. WhenAnyValue emits the current value at
            // once, so the subscriptions start from the loaded data.
            FillDataInEditMode(timesheet);
            // Must come before the subscription that copies IsOvertimeToggled into IsOvertime.
            // That subscription fires immediately, so without this line a saved overtime flag
            // would be reset to false.
            IsOvertimeToggled = IsOvertime;
            // A new draft has no key yet, so it has no attachments to load and nothing is cached
            // until the first save.
            attachmentKey = IsInEditMode ? AttachmentHelper.AttachmentKey(timesheet) : null;

            // The lookup lists; in edit mode each picker is set to the saved code.
            GetProjects = ReactiveCommand.CreateFromObservable(() => _projectService.GetAllProjects());
            GetProjects.ObserveOn(RxApp.MainThreadScheduler).Subscribe(projects =>
            {
                Projects = projects.ToList();
                // The user's current choice wins over the saved code on reload. If no project has
                // the code, the selection becomes null. Example: with P2 selected, a reload
                // returning P1 and P2 keeps P2.
                SelectedProject = Projects.FirstOrDefault(x => x.Code == (SelectedProject?.Code ?? timesheet?.ProjectCode));
            });

            GetLocations = ReactiveCommand.CreateFromObservable(() => _calendarService.GetLocations());
            GetLocations.ObserveOn(RxApp.MainThreadScheduler).Subscribe(locations =>
            {
                Locations = locations.ToList();
                SelectedLocation = Locations.FirstOrDefault(x => x.Code == (SelectedLocation?.Code ?? timesheet?.Location?.Code));
            });

            GetShifts = ReactiveCommand.CreateFromObservable(() => _shiftService.GetAllShifts());
            GetShifts.ObserveOn(RxApp.MainThreadScheduler).Subscribe(shifts =>
            {
                Shifts = shifts.ToList();
                // Setting SelectedShift here fires the shift subscription below, which sets the
                // hours and loads the overtime types.
                SelectedShift = Shifts.FirstOrDefault(x => x.Code == (SelectedShift?.Code ?? timesheet?.Shift?.Code));
            });

            // Approver 1 and 2 are picked from the supervisors of AppType 1 and 2.
            GetSupervisors = ReactiveCommand.CreateFromObservable(() => _supervisorService.GetSupervisors());
            GetSupervisors.ObserveOn(RxApp.MainThreadScheduler).Subscribe(supervisors =>
            {
                Supervisors = supervisors.ToList();
                // A supervisor with any other AppType appears in neither approver list.
                FilteredApprover1 = Supervisors.Where(x => x.AppType == 1).ToList();
                FilteredApprover2 = Supervisors.Where(x => x.AppType == 2).ToList();
                SelectedApprover1 = FilteredApprover1.FirstOrDefault(x => x.AppPostID == prevSelectedApp1PostID);
                SelectedApprover2 = FilteredApprover2.FirstOrDefault(x => x.AppPostID == prevSelectedApp2PostID);
            });
            // Nulls are filtered out, so a picker that clears its selection while its list is
            // replaced does not wipe the remembered post id.
            this.WhenAnyValue(x => x.SelectedApprover1).Where(x => x != null).Subscribe(x => prevSelectedApp1PostID = x.AppPostID);
            this.WhenAnyValue(x => x.SelectedApprover2).Where(x => x != null).Subscribe(x => prevSelectedApp2PostID = x.AppPostID);

            // The overtime types are those of the selected shift; the type chosen last is kept,
            // as the picker clears the selection while its list is replaced.
            _getOvertimesFromShift = ReactiveCommand.CreateFromObservable((Shift shift) => _overtimeService.GetOvertimes(shift.Code));
            _getOvertimesFromShift.ObserveOn(RxApp.MainThreadScheduler).Subscribe(overtimes =>
            {
                OvertimeTypes = overtimes.ToList();
                SelectedOvertimeType = OvertimeTypes.FirstOrDefault(x => x.Code == prevSelectedOvertimeTypeCode);
            });
            this.WhenAnyValue(x => x.SelectedOvertimeType).Where(x => x != null).Subscribe(x => prevSelectedOvertimeTypeCode = x.Code);
            // With no shift it returns an empty list without calling the service. That result does
            // not reach OvertimeTypes, so the current list is left as it is.
            GetOvertimeTypes = ReactiveCommand.CreateFromObservable(() => SelectedShift == null
                ? Observable.Return<IList<Overtime>>(new List<Overtime>())
                : _getOvertimesFromShift.Execute(SelectedShift));

            // Each load failure is shown through the shared LoadingError interaction. A subscriber
            // on ThrownExceptions also keeps ReactiveUI from passing the error to its default
            // handler.
            foreach (var command in new IHandleObservableErrors[] { GetProjects, GetLocations, GetShifts, GetSupervisors, _getOvertimesFromShift, GetOvertimeTypes })
            {
                command.ThrownExceptions.SelectMany(ex => Interactions.LoadingError.Handle(ex)).Subscribe();
            }

            // The activities are those of the selected project.
            this.WhenAnyValue(x => x.SelectedProject).Subscribe(project =>
            {
                // A null project or a project without activities gives an empty list, so
                // SelectedActivity becomes null.
                Activities = project?.Activities?.ToList() ?? new List<Activity>();
                // The current activity code wins over the saved code, so the chosen activity
                // survives a project reload when the new project has the same code.
                SelectedActivity = Activities.FirstOrDefault(x => x.Code == (SelectedActivity?.Code ?? timesheet?.Activity?.Code));
            });

            // A shift choice sets the worked hours and loads its overtime types.
            this.WhenAnyValue(x => x.SelectedShift).Where(x => x != null).Subscribe(shift =>
            {
                // The initial null value is filtered out above, so in edit mode the first shift
                // seen here is the saved one reselected by GetShifts. Every later shift change
                // overwrites the worked hours with the shift's start and end.
                if (isFirstTimeProcessing)
                {
                    isFirstTimeProcessing = false;
                }
                else
                {
                    UpdateWorkHours(shift);
                }

                // The empty error handler stops a failed load from throwing here; the failure is
                // still reported through the command's ThrownExceptions subscription.
                _getOvertimesFromShift.Execute(shift).Subscribe(_ => { }, _ => { });
            });

            // Builds a throwaway Timesheet so this view model uses the same training-or-meeting
            // rule as the model.
            _isTrainingOrMeeting = this.WhenAnyValue(x => x.SelectedActivity)
                .Select(activity => new Timesheet { Activity = activity }.IsTrainingMeetingVisible)
                .ToProperty(this, nameof(IsTrainingOrMeeting));

            // "h.mm" from the overtime hours, the end a day later with +1 day.
            _totalActualOvertimeHours = this.WhenAnyValue(x => x.OvertimeHoursFrom, x => x.OvertimeHoursTo, x => x.IsAddOneDay,
                    (from, to, addOneDay) =>
                    {
                        // The text after the dot is minutes, not a decimal fraction. Example:
                        // 18:00 to 02:30 with +1 day gives 26:30 − 18:00 = 8:30, shown as "8.30".
                        // Without +1 day the span is negative, so the result is "0.00".
                        var span = (addOneDay ? to.Add(TimeSpan.FromDays(1)) : to) - from;
                        return span > TimeSpan.Zero ? $"{(int)span.TotalHours}.{span.Minutes:00}" : "0.00";
                    })
                .ToProperty(this, nameof(TotalActualOvertimeHours));

            // Overtime needs a shift, since its types come from the shift.
            _canAddOvertime = this.WhenAnyValue(x => x.SelectedShift)
                .Select(shift => shift != null && !_isLocked)
                .ToProperty(this, nameof(CanAddOvertime));

            // A shift that is not a working day is saved without hours, so they can't be edited.
            this.WhenAnyValue(x => x.SelectedShift)
                .Select(shift => (shift?.IsInWorkingDay ?? true) && !_isLocked)
                .ToPropertyEx(this, x => x.CanEditWorkingHour);

            this.WhenAnyValue(x => x.IsOvertimeToggled).Subscribe(isToggled => IsOvertime = isToggled);

            Save = ReactiveCommand.CreateFromTask(async () =>
            {
                // Passes the original timesheet, so an edit reuses its id and keys.
                await SaveDraft(timesheet);
            });
            Save.ThrownExceptions.SelectMany(ex => Interactions.LoadingError.Handle(ex)).Subscribe();
            // Navigation runs only after a successful save. On failure the error interaction fires
            // and the page stays open.
            Save.SelectMany(x => NavigationService.PopToRootPage(true)).Subscribe();

            // Only a saved draft can be deleted, after the user confirms.
            Delete = ReactiveCommand.CreateFromObservable(() =>
                _userDialogs.ConfirmAsync("Are you sure want to delete this timesheet?")
                    .ToObservable()
                    .SelectMany(isConfirmed => isConfirmed
                        ? _timesheetService.DeleteTimesheet(timesheet.Id).SelectMany(x => NavigationService.PopToRootPage(true))
                        : Observable.Return(Unit.Default)),
                Observable.Return(IsInEditMode));
            Delete.ThrownExceptions.SelectMany(ex => Interactions.LoadingError.Handle(ex)).Subscribe();

            // Every draft is confirmed, as the service does it.
            Confirm = ReactiveCommand.CreateFromObservable(() =>
                _timesheetService.ConfirmAllTimesheets().SelectMany(x => NavigationService.PopToRootPage(true)));
            Confirm.ThrownExceptions.SelectMany(ex => Interactions.LoadingError.Handle(ex)).Subscribe();

            // The draft is saved, then submitted with its attachments, as the submit list does for
            // each checked day.
            Submit = ReactiveCommand.CreateFromTask(async () =>
            {
                // LoadingFinished is raised at the end of this block, after the status change.
                Interactions.LoadingStarted.Handle(Unit.Default).Subscribe();
                // Saving first means the server receives the form as it now stands, including
                // edits made since the last save.
                var draft = await SaveDraft(timesheet);
                // The day goes up as it was saved (dated at midnight), as the submit list sends it.
                var saved = (await _timesheetService.GetMyTimesheets(draft.TimesheetDate.Date)).First(x => x.Id == draft.Id);
                // The document reference returned here links the uploaded files to the submitted
                // timesheet. "TMESHT" is the same module code that LoadAttachmentsCommand uses to
                // fetch them.
                var docRef = await _timesheetService.SubmitTimesheet(saved);
                // An attachment without bytes is sent as an empty stream under its file name.
                var parts = Attachments.Select(x => new Refit.StreamPart(new System.IO.MemoryStream(x.FileBytes ?? new byte[0]), x.FileName)).ToList();
                await _timesheetService.SubmitAttachment(parts, docRef, "TMESHT");
                // The uploaded files' offline copies have no server key to delete them by; the
                // detail page caches the server's copies instead.
                await _timesheetService.RemoveOfflineAttachments(attachmentKey);
                // The status becomes Submitted only after the submit and the attachment upload
                // both finish; a failure before this leaves the draft status as saved.
                await _timesheetService.ChangeStatusTimesheet(draft.Id, TimesheetStatus.Submitted);
                Interactions.LoadingFinished.Handle(Unit.Default).Subscribe();
            });
            Submit.ThrownExceptions.SelectMany(ex => Interactions.LoadingError.Handle(ex)).Subscribe();
            Submit.SelectMany(x => NavigationService.PopToRootPage(true)).Subscribe();

            // Prev and next step through the saved timesheets, as the detail page does.
            var nextTimesheetObs = IsInEditMode ? _timesheetService.GetNextTimesheet(timesheet.Id) : Observable.Return<Timesheet>(null);
            GoToNextDetail = ReactiveCommand.CreateFromObservable(() => nextTimesheetObs, nextTimesheetObs.Select(x => x != null));
            var prevTimesheetObs = IsInEditMode ? _timesheetService.GetPrevTimesheet(timesheet.Id) : Observable.Return<Timesheet>(null);
            GoToPrevDetail = ReactiveCommand.CreateFromObservable(() => prevTimesheetObs, prevTimesheetObs.Select(x => x != null));
            foreach (var command in new[] { GoToNextDetail, GoToPrevDetail })
            {
                command.ThrownExceptions.SelectMany(ex => Interactions.LoadingError.Handle(ex)).Subscribe();
                // A draft opens in this form again in edit mode; FillDataInEditMode replaces the
                // DateTime.Now passed here with the draft's own date. Any other status opens the
                // detail page.
                command.SelectMany(x => x.Status == TimesheetStatus.Draft
                        ? NavigationService.PushPage(new AddTimesheetViewModel(DateTime.Now, x), animate: true)
                        : NavigationService.PushPage(new DetailTimesheetViewModel(x), animate: true))
                    .Subscribe();
            }

            // Enabled only in edit mode, since the copy page is given the saved timesheet.
            CopyTimesheet = ReactiveCommand.CreateFromObservable(() =>
                NavigationService.PushPage(new CopyTimesheetViewModel(timesheet), animate: true),
                Observable.Return(IsInEditMode));

            // Attachments are read from the offline cache first, then from the server.
            LoadAttachmentsCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // A null key means a new draft, so there is nothing to load.
                if (attachmentKey == null) return;
                var attachments = await _timesheetService.GetOfflineAttachments(attachmentKey);
                // The server is asked only when the cache is empty and the timesheet has a
                // document reference, which it gets on submit.
                if (!attachments.Any() && !string.IsNullOrEmpty(timesheet.DocumentReference))
                {
                    attachments = await _timesheetService.GetOnlineAttachments(timesheet.DocumentReference, "TMESHT");
                    foreach (var attachment in attachments)
                    {
                        // Server files arrive as base64. Each is decoded, written to a local file
                        // and then cached under the key, so the next open reads it offline.
                        attachment.FileBytes = Convert.FromBase64String(attachment.FileString);
                        attachment.FilePath = AttachmentHelper.SaveFile(attachment.FileBytes, attachment.FileName);
                    }

                    await _timesheetService.AddOfflineAttachments(attachmentKey, attachments);
                }

                foreach (var attachment in attachments)
                {
                    Attachments.Add(attachment);
                }
            });
            LoadAttachmentsCommand.ThrownExceptions.SelectMany(ex => Interactions.LoadingError.Handle(ex)).Subscribe();
            // Runs once as the page is built; its results are appended to Attachments.
            LoadAttachmentsCommand.Execute().Subscribe();

            // A picked file is attached; it is kept with the draft when the draft is saved.
            OpenMenuCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // A null file means the user cancelled the picker.
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions());
                if (file == null) return;
                using (var stream = file.GetStream())
                using (var memory = new System.IO.MemoryStream())
                {
                    // The copy in memory gives both the raw bytes sent on submit and the base64
                    // string.
                    await stream.CopyToAsync(memory);
                    Attachments.Add(new Attachment
                    {
                        FileName = System.IO.Path.GetFileName(file.Path),
                        FilePath = file.Path,
                        FileBytes = memory.ToArray(),
                        FileString = Convert.ToBase64String(memory.ToArray())
                    });
                }
            });
            OpenMenuCommand.ThrownExceptions.SelectMany(ex => Interactions.LoadingError.Handle(ex)).Subscribe();

            DeleteAttachmentCommand = ReactiveCommand.CreateFromTask<Attachment>(async x =>
            {
                // Returns without changes when the user does not confirm.
                if (!await _userDialogs.ConfirmAsync("Are you sure want to delete this attachment?")) return;
                Attachments.Remove(x);
                if (!string.IsNullOrEmpty(attachmentKey))
                {
                    // Rewrites the whole cache for the key from the remaining list instead of
                    // removing a single entry.
                    await _timesheetService.RemoveOfflineAttachments(attachmentKey);
                    await _timesheetService.AddOfflineAttachments(attachmentKey, Attachments);
                }

                // Only an attachment that came from the server is deleted there.
                if (x.FilePk != 0)
                {
                    await _timesheetService.RemoveOnlineAttachment(x.FilePk, x.FileName);
                }
            });
            DeleteAttachmentCommand.ThrownExceptions.SelectMany(ex => Interactions.LoadingError.Handle(ex)).Subscribe();
        }

        /// <summary>
        /// Validates the form, then adds the new draft or edits the saved one, with its
        /// attachments.
        /// </summary>
        private async Task<Timesheet> SaveDraft(Timesheet timesheet)
        {
            // Each check throws with a message for the user, so nothing is stored when a local
            // check fails. The service's own validation runs after the local checks.
            ValidateRequiredFields();
            ValidateHours();
            var draft = CreateTimesheet(timesheet);
            await _timesheetService.ValidateTimesheet(draft);
            if (IsInEditMode)
            {
                await _timesheetService.EditTimesheet(draft);
            }
            else
            {
                await _timesheetService.AddTimesheet(draft);
            }

            // A draft whose project or date changed keeps its attachments under the new key only.
            var savedKey = AttachmentHelper.AttachmentKey(draft);
            // Example: a draft cached under the key for project A that is resaved with project B
            // has A's copy removed and B's written.
            if (attachmentKey != null && attachmentKey != savedKey)
            {
                await _timesheetService.RemoveOfflineAttachments(attachmentKey);
            }

            attachmentKey = savedKey;
            // Clearing before adding replaces the cached list instead of appending, so resaving
            // does not duplicate attachments.
            await _timesheetService.RemoveOfflineAttachments(attachmentKey);
            await _timesheetService.AddOfflineAttachments(attachmentKey, Attachments);
            // Returns the draft built here, not a copy reloaded from storage; Submit looks the
            // saved one up again.
            return draft;
        }

        /// <summary>
        /// Only the start and end are copied; IsWorkedHoursNextDay keeps the user's value.
        /// </summary>
        private void UpdateWorkHours(Shift selectedShift)
        {
            WorkedHoursFrom = selectedShift.StartHour;
            WorkedHoursTo = selectedShift.EndHour;
        }

        /// <summary>
        /// Does nothing for a new draft. It sets properties directly before any subscription
        /// exists, so no reactive rule runs on these values.
        /// </summary>
        void FillDataInEditMode(Timesheet timesheet)
        {
            if (timesheet == null) return;

            SelectedDate = timesheet.TimesheetDate;
            WorkedHoursFrom = timesheet.WorkedHoursFrom;
            WorkedHoursTo = timesheet.WorkedHoursTo;
            IsWorkedHoursNextDay = timesheet.IsWorkedHoursNextDay;
            IsOvertime = timesheet.IsOvertime;
            // The overtime switch state starts from the saved overtime flag; ValidateHours reads
            // IsOvertimeSwitchEnabled.
            IsOvertimeSwitchEnabled = timesheet.IsOvertime;
            OvertimeHoursFrom = timesheet.ActualOvertimeHoursFrom;
            OvertimeHoursTo = timesheet.ActualOvertimeHoursTo;
            IsAddOneDay = timesheet.IsAddOneDay;
            OvertimeDescription = timesheet.OvertimeDescription;
            Remarks = timesheet.CancelRemark;
            ApproverComments = timesheet.ApproverComment;
            Status = timesheet.Status.GetDescription().ToUpperInvariant();
            TrainingOrMeetingDescription = timesheet.TrainingOrMeetingDescription;
            if (timesheet.Overtimes != null)
            {
                // Without saved records the empty collection made in the constructor stays.
                OverTimes = new ObservableCollection<TimeSheet_Overtime>(timesheet.Overtimes);
            }
        }

        private void ValidateRequiredFields()
        {
            // An unset date equals DateTime.MinValue, which fails this check.
            bool isValid = SelectedDate > DateTime.MinValue;
            if (SelectedProject == null) { isValid = false; }
            if (SelectedLocation == null) { isValid = false; }
            if (SelectedActivity == null) { isValid = false; }
            if (SelectedShift == null) { isValid = false; }

            // A training or meeting entry fails only when the overtime type or description is
            // missing and the training description is also blank. Example: no overtime type and a
            // description of "  " makes the form invalid.
            if (IsTrainingOrMeeting)
            {
                if(SelectedOvertimeType == null 
                    || string.IsNullOrEmpty(OvertimeDescription) 
                    || string.IsNullOrWhiteSpace(OvertimeDescription))
                {
                    if (string.IsNullOrEmpty(TrainingOrMeetingDescription)
                    || string.IsNullOrWhiteSpace(TrainingOrMeetingDescription))
                    {
                        isValid = false;
                    }
                }
            }

            // Only records already added with Add OT count. Values typed into the overtime editor
            // but not added do not satisfy this check.
            if (IsOvertime)
            {
                if(OverTimes == null || (OverTimes != null && OverTimes.Count == 0))
                {
                    throw new InvalidProgramException("Please add at least one of the overtime record.");
                }
            }

            // Either approver is enough; the check uses Empno, not the post id.
            var (App1, App2) = (SelectedApprover1?.Empno, SelectedApprover2?.Empno);
            if (string.IsNullOrEmpty(App1) && string.IsNullOrEmpty(App2))
            {
                throw new InvalidProgramException("Please select at least one approver.");
            }
            // This generic message is thrown last, so the overtime and approver messages take
            // precedence even when required fields are also missing.
            if (!isValid)
            {
                throw new InvalidProgramException("Please fill all required fields");
            }
        }

        private void ValidateHours()
        {
            bool isValid = true;
            // Non-working-day shifts skip every hour check, since CreateTimesheet saves them with
            // zero hours. A null shift does not return here, but ValidateRequiredFields has
            // already rejected it.
            if (SelectedShift?.IsInWorkingDay == false) { return; }
            var workedHoursto = WorkedHoursTo;
            if (IsWorkedHoursNextDay)
            {
                // Example: 22:00 to 06:00 with next day becomes 30:00 − 22:00 = 480 minutes.
                workedHoursto = workedHoursto.Add(new TimeSpan(24, 0, 0));
            }
            if ((workedHoursto - WorkedHoursFrom).TotalMinutes <= 0)
            {
                isValid = false;
            }
            // Leave activities may have zero or negative hours. SelectedActivity is not null here,
            // because ValidateRequiredFields runs first.
            if (!isValid && !SelectedActivity.IsLeave)
            {
                throw new InvalidProgramException("You are entering 0 Worked Hours or less. Please enter correct hours or tick +1day if you worked until the next day.");
            }

            // Example: 08:00 to 09:00 with next day is 1500 minutes, which is over 1440, so it is
            // rejected.
            if ((workedHoursto - WorkedHoursFrom).TotalMinutes > 1440)
            {
                throw new InvalidProgramException("Worked Hours cannot be more than 24 hours.");
            }

            if ((workedHoursto - WorkedHoursFrom).TotalMinutes < 480 && IsOvertimeSwitchEnabled)
            {
                throw new InvalidProgramException("Worked Hours cannot be more than 24 hours.");
            }
        }

        /// <summary>
        /// The result's first item is true when the overtime entry is acceptable. When several
        /// checks fail, errorMessage holds the message of the last failing check.
        /// </summary>
        private async Task<Tuple<(bool isValid, string errorMessage)>> ValidateOvertime()
        {
            bool isValid = true;
            string errorMessage = "";
            // With overtime off, or with the OT6 type code, it returns valid without running any
            // check. A missing type counts as not OT6.
            if (!IsOvertime || (IsOvertime && (SelectedOvertimeType?.Code.Equals("OT6") ?? false)))
                return await Task.FromResult(new Tuple<(bool isValid, string errorMessage)>((isValid, errorMessage)));
            bool isOvertimeHourValid = true;
            bool isFallInWorkingHour = false;

            var otToHours = OvertimeHoursTo;
            if (IsAddOneDay)
            {
                otToHours = otToHours.Add(new TimeSpan(24, 0, 0));
            }
            // Example: 20:00 to 20:00 without +1 day gives 0 minutes and is rejected.
            if ((otToHours - OvertimeHoursFrom).TotalMinutes <= 0)
            {
                isOvertimeHourValid = false;
            }

            var workedHoursto = WorkedHoursTo;
            if (IsWorkedHoursNextDay)
            {
                workedHoursto = WorkedHoursTo.Add(new TimeSpan(24, 0, 0));
            }

            // The three tests find an overlap when the OT start lies inside the worked span, the
            // OT end lies inside it, or the OT covers the whole span. Example: worked 08:00 to
            // 17:00 and OT 16:00 to 19:00 overlap; OT 17:00 to 19:00 only touches the span and
            // passes.
            if (WorkedHoursFrom <= OvertimeHoursFrom && OvertimeHoursFrom < workedHoursto)
            {
                isFallInWorkingHour = true;
            }
            else if (WorkedHoursFrom < otToHours && otToHours <= workedHoursto)
            {
                isFallInWorkingHour = true;
            }
            else if (OvertimeHoursFrom <= WorkedHoursFrom && workedHoursto <= otToHours)
            {
                isFallInWorkingHour = true;
            }

            // On a public-holiday shift the overtime may overlap the worked hours.
            if (isFallInWorkingHour && !SelectedShift.IsPublicHoliday)
            {
                errorMessage = "OT hours should not overlap with working hours";
                isValid = false;
            }

            if (!isOvertimeHourValid)
            {
                errorMessage = "You are entering 0 OT Hours or less. Please enter correct hours or tick +1day if you worked until the next day.";
                isValid = false;
            }

            if ((otToHours - OvertimeHoursFrom).TotalMinutes > 1440)
            {
                errorMessage = "OT Hours cannot be more than 24 hours. Please enter correct hours or tick +1day if you worked until the next day.";
                isValid = false;
            }

            if (OverTimes != null)
            {
                var overTimes = new List<TimeSheet_Overtime>();
                // The record being edited is left out by reference, so it is not compared with
                // itself.
                if(CurrentEditOverTime != null)
                {
                    overTimes = OverTimes.Where(a => a != CurrentEditOverTime).ToList();
                }
                else
                {
                    overTimes = OverTimes.ToList();
                }

                foreach (var item in overTimes)
                {
                    // The other record's end is pushed a day forward by its own +1 day flag,
                    // matching how otToHours is built.
                    var itemOvertimeHoursTo = item.IsAddOneDay ? item.ActualOvertimeHoursTo.Add(new TimeSpan(24, 0, 0)) : item.ActualOvertimeHoursTo;
                    // && binds tighter than ||, so each pair forms one clause. Strict comparisons
                    // let records that only touch pass, such as 17:00 to 19:00 and 19:00 to 21:00,
                    // while the last clause catches identical spans.
                    if (OvertimeHoursFrom > item.ActualOvertimeHoursFrom
                        && OvertimeHoursFrom < itemOvertimeHoursTo
                        || (otToHours > item.ActualOvertimeHoursFrom
                        && otToHours < itemOvertimeHoursTo)
                        || (item.ActualOvertimeHoursFrom > OvertimeHoursFrom
                        && item.ActualOvertimeHoursFrom < otToHours)
                        || (itemOvertimeHoursTo > OvertimeHoursFrom
                        && itemOvertimeHoursTo < otToHours)
                        || (OvertimeHoursFrom == item.ActualOvertimeHoursFrom && otToHours == itemOvertimeHoursTo))
                    {
                        errorMessage = "OT Time overlapped with another OT record.";
                        isValid = false;
                    }
                }
            }

            // Checked last, so its message replaces any earlier one.
            if (string.IsNullOrEmpty(OvertimeDescription))
            {
                errorMessage = "Please Enter OT Description.";
                isValid = false;
            }
            // No real asynchronous work is done; the result is ready synchronously and wrapped in
            // a task.
            return await Task.FromResult(new Tuple<(bool isValid, string errorMessage)>((isValid, errorMessage)));
        }

        private Timesheet CreateTimesheet(Timesheet timesheet)
        {
            // Reuses the saved id in edit mode, so the service edits that record; a new draft gets
            // a new Guid.
            var timesheetItem = new Timesheet()
            {
                Id = timesheet?.Id ?? Guid.NewGuid()
            };
            // The day comes from the picker and the time from the clock. Example: picking 3 March
            // at 14:05:09 gives 3 March 14:05:09; Submit later finds the draft by the date part
            // only.
            timesheetItem.TimesheetDate = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            timesheetItem.ProjectCode = SelectedProject.Code;
            timesheetItem.ProjectName = SelectedProject.Description;
            timesheetItem.Location = SelectedLocation;
            timesheetItem.Activity = SelectedActivity;
            timesheetItem.Shift = SelectedShift;
            // A cleared approver picker keeps the saved post id instead of erasing it.
            timesheetItem.App1PostID = SelectedApprover1 == null ? timesheet?.App1PostID : SelectedApprover1?.AppPostID;
            timesheetItem.App2PostID = SelectedApprover2 == null ? timesheet?.App2PostID : SelectedApprover2?.AppPostID;
            // A non-working-day shift is stored with 00:00 to 00:00 and no next-day flag, whatever
            // the fields hold.
            timesheetItem.WorkedHoursFrom = SelectedShift.IsInWorkingDay ? WorkedHoursFrom : new TimeSpan(0, 0, 0);
            timesheetItem.WorkedHoursTo = SelectedShift.IsInWorkingDay ? WorkedHoursTo : new TimeSpan(0, 0, 0);
            timesheetItem.IsWorkedHoursNextDay = SelectedShift.IsInWorkingDay ? IsWorkedHoursNextDay : false;
            timesheetItem.IsOvertime = IsOvertime;
            // A Rejected or Recall timesheet is saved as Recall; a new draft or any other status
            // is saved as Draft.
            timesheetItem.Status = (timesheet != null && (timesheet.Status == TimesheetStatus.Rejected || timesheet.Status == TimesheetStatus.Recall)) ? TimesheetStatus.Recall : TimesheetStatus.Draft;
            timesheetItem.Pk = timesheet?.Pk;
            timesheetItem.DetailPk = timesheet?.DetailPk ?? 0;

            // With overtime on, the editor's single set of overtime fields is stored next to the
            // full list of records.
            if (IsOvertime)
            {
                timesheetItem.OvertimePk = timesheet?.OvertimePk ?? 0;
                timesheetItem.OvertimeTypeCode = SelectedOvertimeType.Code;
                timesheetItem.ActualOvertimeHoursFrom = OvertimeHoursFrom;
                timesheetItem.ActualOvertimeHoursTo = OvertimeHoursTo;
                timesheetItem.IsAddOneDay = IsAddOneDay;
                timesheetItem.TotalActualOvertimeHours = TotalActualOvertimeHours;
                timesheetItem.OvertimeDescription = OvertimeDescription;
                timesheetItem.Overtimes = OverTimes.ToList();
            }
            // The training description is kept only for a training or meeting activity; otherwise
            // it stays at its default.
            if (timesheetItem.IsTrainingMeetingVisible)
            {
                timesheetItem.TrainingOrMeetingDescription = TrainingOrMeetingDescription;
            }
            return timesheetItem;
        }


        /// <summary>
        /// The expression body creates a new Command on every read of the property.
        /// </summary>
        public ICommand SaveOTCommand =>
            new Command(async () =>
            {
                if (OverTimes == null) { OverTimes = new ObservableCollection<TimeSheet_Overtime>(); }

                // Validation runs before the type check. A missing type shows its own alert
                // instead of the validation message.
                var isValidOvertime = await ValidateOvertime();

                if (SelectedOvertimeType == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "Please select overtime type!", "Ok");
                }
                else if (isValidOvertime.Item1.isValid)
                {
                    // A null edit target adds a new record; otherwise the record loaded by
                    // EditOTCommand is updated in place.
                    if (CurrentEditOverTime == null)
                    {
                        OverTimes.Add(new TimeSheet_Overtime()
                        {
                            OvertimeTypeCode = SelectedOvertimeType.Code,
                            OvertimeTypeName = SelectedOvertimeType.Description,
                            ActualOvertimeHoursFrom = OvertimeHoursFrom,
                            ActualOvertimeHoursTo = OvertimeHoursTo,
                            IsAddOneDay = IsAddOneDay,
                            TotalActualOvertimeHours = TotalActualOvertimeHours,
                            OvertimeDescription = OvertimeDescription
                        });
                    }
                    else
                    {
                        // Found by reference, so only the exact record loaded into the editor is
                        // changed.
                        var editOT = OverTimes.FirstOrDefault(a => a == CurrentEditOverTime);
                        if (editOT != null)
                        {
                            editOT.OvertimeTypeCode = SelectedOvertimeType.Code;
                            editOT.OvertimeTypeName = SelectedOvertimeType.Description;
                            editOT.ActualOvertimeHoursFrom = OvertimeHoursFrom;
                            editOT.ActualOvertimeHoursTo = OvertimeHoursTo;
                            editOT.IsAddOneDay = IsAddOneDay;
                            editOT.TotalActualOvertimeHours = TotalActualOvertimeHours;
                            editOT.OvertimeDescription = OvertimeDescription;
                        }
                    }
                    // Undoes the highlight and the hidden buttons that EditOTCommand set on the
                    // rows.
                    foreach (var item in OverTimes)
                    {
                        item.BackGroundColor = Color.White;
                        item.IsEditVisible = true;
                        item.IsDeleteVisible = true;
                    }
                    if (CurrentEditOverTime != null)
                    {
                        CurrentEditOverTime = null;
                    }
                    IsCancelOTVisible = false;
                    SaveOTText = "Add OT";
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", isValidOvertime.Item1.errorMessage, "Ok");
                }
            });

        public ICommand CancelOTCommand =>
            new Command(() =>
            {
                // This restores the rows and the button label and ends the edit, so the next save
                // adds a record. The field values are left as they are.
                foreach (var item in OverTimes)
                {
                    item.BackGroundColor = Color.White;
                    item.IsEditVisible = true;
                    item.IsDeleteVisible = true;
                }
                CurrentEditOverTime = null;
                IsCancelOTVisible = false;
                SaveOTText = "Add OT";
            });

        public ICommand DeleteOTCommand =>
            new Command<TimeSheet_Overtime>((TimeSheet_Overtime data) =>
            {
                // Removes the row passed by the list item; no confirmation is asked.
                OverTimes.Remove(data);
            });

        public ICommand EditOTCommand =>
            new Command<TimeSheet_Overtime>((TimeSheet_Overtime data) =>
            {
                // Looked up in the current shift's type list. A code missing from that list leaves
                // the selection null, and the remembered code is kept.
                SelectedOvertimeType = OvertimeTypes.FirstOrDefault(a => a.Code == data.OvertimeTypeCode);
                OvertimeHoursFrom = data.ActualOvertimeHoursFrom;
                OvertimeHoursTo = data.ActualOvertimeHoursTo;
                IsAddOneDay = data.IsAddOneDay;
                OvertimeDescription = data.OvertimeDescription;

                // Only the edited row is highlighted, but edit and delete are hidden on every row,
                // so only one record can be edited at a time.
                foreach (var item in OverTimes)
                {
                    if (item == data)
                    {
                        item.BackGroundColor = Color.LightBlue;
                    }
                    item.IsEditVisible = false;
                    item.IsDeleteVisible = false;
                }
                // From here on SaveOTCommand updates this record instead of adding one, until a
                // save or CancelOTCommand clears it.
                CurrentEditOverTime = data;
                SaveOTText = "Update";
                IsCancelOTVisible = true;
            });
    }
}
