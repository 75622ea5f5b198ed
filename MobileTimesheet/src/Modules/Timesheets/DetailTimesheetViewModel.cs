/*
 * Builds a read-only view of one timesheet and adds actions for its attachments, for asking to
 * cancel it, for stepping to the next or previous timesheet, and for copying it. All of the work
 * happens in the constructor. It takes services from the arguments, or from the Splat locator when
 * none are passed, and starts loading attachments at once. It then copies display fields from the
 * model and wires each command to the shared Interactions for loading and error feedback. The
 * catch only logs, so anything assigned after a step that throws keeps its default value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using ReactiveUI;
using Acr.UserDialogs;
using Splat;
using System.Reactive.Subjects;
using MobileTimesheet.Commons.Extensions;
using Sextant;
using MobileTimesheet.Services.Timesheet;
using System.Reactive.Disposables;
using ReactiveUI.Fody.Helpers;
using MobileTimesheet.Models;
using MobileTimesheet.Models.Enums;
using ReactiveUI.XamForms;
using MobileTimesheet.Helper;

namespace MobileTimesheet.Modules.Timesheets
{
    public class DetailTimesheetViewModel : BaseViewModel
    {
        /// <summary>
        /// Pattern passed to ToTimeString for the worked-hour and overtime fields, so times show
        /// with a dot between hours and minutes.
        /// </summary>
        private const string TimeFormatter = "HH.mm";
        /// <summary>
        /// Used with the invariant culture below, so the month name is spelled out in English
        /// whatever the device locale is.
        /// </summary>
        private const string DateFormatter = "dd MMMM yyyy";
        private readonly ITimesheetService _timesheetService;
        private readonly IUserDialogs _userDialogs;

        [Reactive]
        public ObservableCollection<Attachment> Attachments { get; private set; }

        public ReactiveCommand<Unit, MobileTimesheet.Models.Timesheet> GoToPrevDetail { get; }

        public ReactiveCommand<Unit, MobileTimesheet.Models.Timesheet> GoToNextDetail { get; }

        public ReactiveCommand<Unit, Unit> CopyTimesheet { get; }

        public ReactiveCommand<Unit, Unit> LoadAttachmentsCommand { get; }

        public ReactiveCommand<Attachment, Unit> DeleteAttachmentCommand { get; }

        public Interaction<Exception, bool> TimesheetInteraction { get; }

        [Reactive]
        public bool IsBusy { get; private set; }

        public string Status { get; }

        public string CancelRemarks { get; set; }

        public string ApproverComments { get; set; }

        public string Date { get; }

        public string Project { get; }

        public string Approver1 { get; }

        public string Approver2 { get;  }

        public string Location { get; }

        public string Activity { get; }

        public string Shift { get; }

        public bool IsTrainingMeetingVisible { get; }

        public string TrainingMeetingDescription { get; }

        public string WorkedHoursFrom { get; }

        public string WorkedHoursTo { get; }

        public bool IsWorkedHoursNextDay { get; set; }

        public bool IsOvertime { get; }

        public string OvertimeType { get; set; }

        public string ActualOvertimeHoursFrom { get; }

        public string ActualOvertimeHoursTo { get; }

        public bool IsAddOneDay { get; }

        public string TotalOvertimeHours { get;  }

        public string TotalApprovedOvertimeHours { get;  }
        /// <summary>
        /// Stays null when the model carries no overtime list, because it is only assigned under
        /// that check in the constructor.
        /// </summary>
        [Reactive]
        public ObservableCollection<MobileTimesheet.Models.Timesheet.TimeSheet_Overtime> OverTimes { get; set; }

        public string OvertimeDescription { get; }

        public bool IsAlreadyRequestToCancel { get; }

        public bool IsVerified { get; }

        public ReactiveCommand<Unit, Unit> Cancel { get; }

        /// <summary>
        /// Derived once from the timesheet by AttachmentHelper, and used as the key for every read
        /// and write of the offline attachment cache.
        /// </summary>
        private string attachmentKey { get; set; }

        public override string Id
        {
            get { return "Detail Timesheet"; }
        }

        public DetailTimesheetViewModel(
            MobileTimesheet.Models.Timesheet timesheet,
            IParameterViewStackService navigationService = null,
            ITimesheetService timesheetService = null,
            IUserDialogs userDialogs = null) : base(navigationService)
        {
            // Created before the try block, so a binding always finds a collection even if the
            // constructor fails partway through.
            Attachments = new ObservableCollection<Attachment>();

            try
            {
                IsBusy = true;

                _timesheetService = timesheetService ?? Locator.Current.GetService<ITimesheetService>();
                _userDialogs = userDialogs ?? Locator.Current.GetService<IUserDialogs>();

                TimesheetInteraction = new Interaction<Exception, bool>();

                Attachments.Clear();
                // Computed before the commands are built, because both the load and delete
                // commands read it when they run.
                attachmentKey = AttachmentHelper.AttachmentKey(timesheet);

                // Reads the offline cache first. Only when that returns null or nothing does it
                // fetch online attachments for the document reference. Each online item has its
                // base64 FileString decoded and saved to a local file, and its path is stored. The
                // whole list is then cached under the key, so later loads come from the cache.
                LoadAttachmentsCommand = ReactiveCommand.CreateFromTask(async () =>
                {
                    var attachments = await _timesheetService.GetOfflineAttachments(attachmentKey);

                    if (attachments != null && attachments.Any())
                    {
                        foreach (var attachment in attachments)
                        {
                            Attachments.Add(attachment);
                        }
                    }
                    else
                    {
                        var onlineAttachments = await _timesheetService.GetOnlineAttachments(timesheet.DocumentReference, "TMESHT");

                        if (onlineAttachments != null && onlineAttachments.Any())
                        {
                            foreach (var attachment in onlineAttachments)
                            {
                                attachment.FileBytes = Convert.FromBase64String(attachment.FileString);
                                attachment.FilePath = AttachmentHelper.SaveFile(attachment.FileBytes, attachment.FileName);

                                Attachments.Add(attachment);
                            }

                            await _timesheetService.AddOfflineAttachments(attachmentKey, onlineAttachments);
                        }
                    }                    
                });

                // Sends failures to the LoadingError interaction; subscribing here stops
                // ReactiveUI from passing unobserved command errors to its default handler.
                LoadAttachmentsCommand.ThrownExceptions.SelectMany(ex => Interactions.LoadingError.Handle(ex)).Subscribe();
                // Execute is lazy, so this Subscribe is what actually starts the first load while
                // the view model is being built.
                LoadAttachmentsCommand.Execute().Subscribe();

                // Acts only after the user confirms. The item is first removed from the bound
                // list. The offline cache entry is then rebuilt by removing the key and re-adding
                // the list that remains. Last, the server copy is deleted by FilePk and FileName,
                // so a failure there comes after the local state has already changed.
                DeleteAttachmentCommand = ReactiveCommand.CreateFromTask<Attachment>(async x =>
                {
                    var deleteConfirmation = await _userDialogs.ConfirmAsync("Are you sure want to delete this attachment?");

                    if (deleteConfirmation)
                    {
                        Attachments.Remove(x);

                        if (!string.IsNullOrEmpty(attachmentKey))
                        {
                            await _timesheetService.RemoveOfflineAttachments(attachmentKey);
                            await _timesheetService.AddOfflineAttachments(attachmentKey, Attachments);
                        }

                        await _timesheetService.RemoveOnlineAttachment(x.FilePk, x.FileName);
                    }
                });

                DeleteAttachmentCommand.ThrownExceptions.SelectMany(ex => Interactions.LoadingError.Handle(ex)).Subscribe();
                DeleteAttachmentCommand.Subscribe();

                // The enum description is upper-cased with the invariant culture, so the casing
                // does not depend on the device locale.
                Status = timesheet.Status.GetDescription().ToUpperInvariant();

                CancelRemarks = timesheet.CancelRemark;

                ApproverComments = timesheet.ApproverComment;

                Date = timesheet.TimesheetDate.ToString(DateFormatter, CultureInfo.InvariantCulture);

                Project = timesheet.ProjectName?.ToUpperInvariant();

                Location = timesheet.Location?.Description?.ToUpperInvariant();

                Activity = timesheet.Activity?.Description?.ToUpperInvariant();

                Shift = timesheet.Shift?.Description;

                // Shows the approver's name, and falls back to the post ID when the name is null
                // or empty; the same rule applies to the second approver.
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

                // A null total shows as zero in the same dot style as TimeFormatter; an empty
                // string is passed through as it is.
                TotalApprovedOvertimeHours = timesheet.TotalApprovedOvertimeHours ?? "00.00";

                OvertimeDescription = timesheet.OvertimeDescription;

                IsAlreadyRequestToCancel = timesheet.IsAlreadyRequestToCancel;

                IsVerified = timesheet.IsVerified;

                if (timesheet.Overtimes != null)
                {
                    OverTimes = new ObservableCollection<MobileTimesheet.Models.Timesheet.TimeSheet_Overtime>(timesheet.Overtimes);
                }

                // Prompts for a remark. If the user presses OK with blank or whitespace text, the
                // command errors with "Cancel Remark is required". With text, Defer makes sure the
                // remark is written onto the passed model only on subscription. LoadingStarted is
                // then raised before CancelTimesheet is called. A dismissed prompt returns Unit,
                // so the result pipeline below also runs in that case.
                Cancel = ReactiveCommand.CreateFromObservable(() =>
                    from value in _userDialogs.PromptAsync("Cancel Remark?", null, null, null, "").ToObservable()
                    from result in
                        value.Ok
                        ? String.IsNullOrEmpty(value.Text) || String.IsNullOrWhiteSpace(value.Text)
                            ? Observable.Throw<Unit>(new InvalidProgramException("Cancel Remark is required"))
                            : Observable.Defer(() =>
                            {
                                timesheet.CancelRemark = value.Text;
                                return Interactions.LoadingStarted
                                                    .Handle(Unit.Default)
                                                    .SelectMany(v => _timesheetService.CancelTimesheet(timesheet));
                            })
                        : Observable.Return(Unit.Default)
                    select result);

                // Ends the loading state without waiting on it, even when LoadingStarted was never
                // raised (as on a blank remark), and then shows the error.
                Cancel.ThrownExceptions
                  .SelectMany(ex =>
                  {
                      Interactions.LoadingFinished
                              .Handle(Unit.Default)
                              .Subscribe();
                      return Interactions.LoadingError.Handle(ex)
                              .Select(x => false);
                  })
                .Subscribe();

                // Every result, including a dismissed prompt, ends the loading state and then pops
                // this page.
                Cancel
                 .SelectMany(x => Interactions.LoadingFinished.Handle(Unit.Default))
                 .SelectMany(x => NavigationService.PopPage(true))
                 .Subscribe();

                // This one observable serves twice: as the can-execute source, which is true when
                // it yields a non-null timesheet, and as the work each execution returns.
                var nextTimesheetObs = _timesheetService.GetNextTimesheet(timesheet.Id);

                var nextCanExecute =
                    nextTimesheetObs
                        .Select(x => x != null);

                GoToNextDetail = ReactiveCommand.CreateFromObservable(
                    () =>
                    {
                        // IsBusy is cleared in the result handler below, or on the error path.
                        IsBusy = true;
                        return nextTimesheetObs;
                    },
                    nextCanExecute);

                // Clears the busy flag set at execution start, logs the error with the command's
                // name, and then shows it through LoadingError.
                GoToNextDetail.ThrownExceptions.Do(ex =>
                {
                    IsBusy = false;
                    LogHost.Log(this).Error(ex, "DetailTimesheetViewModel/GoToNextDetail");
                })
                               .SelectMany(ex => Interactions.LoadingError.Handle(ex))
                               .Subscribe();

                // A Draft timesheet opens in the add/edit screen, dated from the current time. Any
                // other status opens a new detail view of the same kind, which loads its own
                // attachments and neighbours.
                GoToNextDetail
                    .SelectMany(x => {
                        IsBusy = false;

                        if (x.Status == TimesheetStatus.Draft)
                        {
                            // The next timesheet is pushed on top; back returns to the root.
                            return NavigationService.PushPage(new AddTimesheetViewModel(DateTime.Now, x), animate: true);
                        }
                    
                        return NavigationService.PushPage(new DetailTimesheetViewModel(x), animate: true);
                    })
                    .Subscribe();

                // Works the same way as the next-timesheet wiring above, using the previous
                // timesheet instead.
                var prevTimesheetObs = _timesheetService.GetPrevTimesheet(timesheet.Id);

                var prevCanExecute =
                    prevTimesheetObs
                        .Select(x => x != null);

                GoToPrevDetail = ReactiveCommand.CreateFromObservable(
                () =>
                {
                    IsBusy = true;
                    return prevTimesheetObs;
                },
                prevCanExecute);

                // Same error path as GoToNextDetail: clear busy, log under this command's name,
                // then show the error.
                GoToPrevDetail.ThrownExceptions.Do(ex =>
                {
                    IsBusy = false;
                    LogHost.Log(this).Error(ex, "DetailTimesheetViewModel/GoToPrevDetail");
                })
                    .SelectMany(ex => Interactions.LoadingError.Handle(ex))
                    .Subscribe();

                // Routes by status in the same way as GoToNextDetail: Drafts go to the add/edit
                // screen, and anything else goes to a new detail view.
                GoToPrevDetail
                    .SelectMany(x =>
                    {
                        IsBusy = false;

                        if (x.Status == TimesheetStatus.Draft)
                        {
                            return NavigationService.PushPage(new AddTimesheetViewModel(DateTime.Now, x), animate: true);
                        }

                        return NavigationService.PushPage(new DetailTimesheetViewModel(x), animate: true);
                    })
                    .Subscribe();

                // Passes the original model to the copy screen; the command's result is the
                // completion of the push.
                CopyTimesheet = ReactiveCommand.CreateFromObservable(() => 
                    NavigationService.PushPage(new CopyTimesheetViewModel(timesheet), animate: true)
                );

                // Reached only when every step above succeeded, because IsBusy was set to true at
                // the top of the try block.
                IsBusy = false;
            }
            catch(Exception ex)
            {
                // Logs without rethrowing, so the view model is still returned to its caller even
                // when it is only partly initialised.
                this.Log().Error(ex, "DetailTimesheetViewModel/Constructor");
            }
        }
    }
}
