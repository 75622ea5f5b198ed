/*
 * Lets the user tick draft timesheets in a checkbox list and send them to the server, one by one,
 * with their attachments. The Timesheets property and a private SourceList hold the same items.
 * The list drives IsAllChecked and the Submit command's can-execute signal, and every refill of
 * Timesheets is copied into it. A run where every timesheet goes through leads to a status change
 * and the sent items being pruned, or to a return to the root page. Any failure is gathered into
 * one exception; its handler shows the error, deletes locally only the drafts recorded as sent,
 * and leaves the root page if the list ends up empty. GetTimesheets must load the drafts first,
 * since Timesheets stays null until it does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using DynamicData;
using DynamicData.Binding;
using MobileTimesheet.Commons;
using MobileTimesheet.Controls.ViewCells;
using MobileTimesheet.Models.Enums;
using MobileTimesheet.Models.Exceptions;
using MobileTimesheet.Services.Timesheet;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using MobileTimesheet.Helper;
using Splat;
using Xamarin.Forms;
using System.Reactive;
using Syreto.Services;
using MobileTimesheet.Models;
using System.Reactive.Linq;

namespace MobileTimesheet.Modules.Timesheets
{
    public class SubmitTimesheetsViewModel : BaseViewModel
    {
        private readonly IMapper _mapper;
        private readonly ITimesheetService _timesheetService;
        /// <summary>
        /// Backs IsAllChecked, so the value reads false until the first checkbox change arrives.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _isAllChecked;

        /// <summary>
        /// A null argument is resolved from Splat's Locator, so tests can inject fakes while the
        /// app uses registered services.
        /// </summary>
        public SubmitTimesheetsViewModel(
            IMapper mapper = null,
            ITimesheetService timesheetService = null)
            : base()
        {
            _mapper = mapper ?? Locator.Current.GetService<IMapper>();
            _timesheetService = timesheetService ?? Locator.Current.GetService<ITimesheetService>();
            DeleteTimesheetInteraction = new Interaction<SubmitTimesheetException, IEnumerable<DateTime>>();
            // Holds the same items as Timesheets; each place that replaces Timesheets refills this
            // list in one Edit, so the checkbox observers follow the new items.
            SourceList<CheckBoxTimesheetViewModel> checkBoxTimesheets = new SourceList<CheckBoxTimesheetViewModel>();
            // SuccessIds and batchErrorLog are captured by both the Submit body and the
            // ThrownExceptions handler, so the handler sees the outcome of the run that just
            // failed.
            List<Guid> SuccessIds = new List<Guid>();
            string batchErrorLog = "";

            // With notifyOnInitialValue false, this recomputes only when a checkbox toggles, not
            // when items are added. It checks Timesheets rather than the emitted item, so two
            // ticked out of three gives false and three out of three gives true.
            checkBoxTimesheets.Connect()
                .ObserveOn(RxApp.TaskpoolScheduler)
                .WhenPropertyChanged(x => x.IsChecked, false)
                .Select(x => this.Timesheets.All(v => v.IsChecked))
                .ToProperty(this, x => x.IsAllChecked, out _isAllChecked);

            // Emits true once any item is ticked, which lets Submit execute; unticking the last
            // one emits false.
            var canSubmit = checkBoxTimesheets.Connect()
                .ObserveOn(RxApp.TaskpoolScheduler)
                .WhenPropertyChanged(x => x.IsChecked, false)
                .Select(x => this.Timesheets.Any(v => v.IsChecked));

            Submit = ReactiveCommand.CreateFromTask(async () =>
            {
                // Both are reset at the start of each run, so an earlier failed run leaves nothing
                // behind.
                batchErrorLog = "";
                SuccessIds = new List<Guid>();
                // Starts the loading indicator without waiting for the handler; the success and
                // failure pipelines each finish it.
                Interactions.LoadingStarted.Handle(Unit.Default).Subscribe();
                // A lazy query: ValidateTimesheets, Any and the loop each re-read the IsChecked
                // flags of Timesheets when they enumerate it.
                var timesheetsToBeSubmitted = this.Timesheets
                    .Where(v => v.IsChecked);
                // If this throws, no timesheet is sent, and the exception reaches ThrownExceptions
                // with SuccessIds still empty.
                _timesheetService.ValidateTimesheets(timesheetsToBeSubmitted.Select(x => x.Timesheet));
                var timesheets = timesheetsToBeSubmitted.Select(x => x.Timesheet);
                if (timesheets != null && timesheets.Any())
                {
                    foreach (var timesheet in timesheets)
                    {
                        // An empty tsAPIErr at the end of an iteration is what marks this
                        // timesheet as sent.
                        string tsAPIErr = "";
                        var attachmentKey = AttachmentHelper.AttachmentKey(timesheet);
                        string timesheetId = "";
                        try
                        {
                            // Only SubmitTimesheetException is caught here; any other exception
                            // leaves the whole command at once, and SuccessIds keeps the
                            // timesheets already sent.
                            timesheetId = await _timesheetService.SubmitTimesheet(timesheet);
                        }
                        catch (SubmitTimesheetException ex)
                        {
                            // Each error line is the timesheet date as yyyyMMdd, " : ", the
                            // message and a CRLF, so the batch log lists one failed date per line.
                            tsAPIErr = timesheet.TimesheetDate.ToString("yyyyMMdd") + " : " + ex.Message + "\r\n";
                        }
                        // attachmentKey always has the "Attachment_" prefix, so the real gate here is
                        // timesheetId. Attachments are only sent for a timesheet the server
                        // accepted.
                        if (!string.IsNullOrEmpty(attachmentKey) && !string.IsNullOrEmpty(timesheetId))
                        {
                            try
                            {
                                var parts = new List<Refit.StreamPart>();
                                // Attachments stored offline take priority; only when none exist
                                // are the server's copies for the new id fetched and sent again.
                                IEnumerable<Attachment> LstAtts = await _timesheetService.GetOfflineAttachments(attachmentKey);
                                if (LstAtts != null && LstAtts.Any())
                                {
                                    foreach (Attachment item in LstAtts)
                                    {
                                        var stream = new System.IO.MemoryStream(item.FileBytes);
                                        parts.Add(new Refit.StreamPart(stream, item.FileName));
                                    }
                                }
                                else
                                {
                                    IEnumerable<Attachment> LstOnlineAtts = await _timesheetService.GetOnlineAttachments(timesheetId, "TMESHT");
                                    if (LstOnlineAtts != null && LstOnlineAtts.Any())
                                    {
                                        foreach (Attachment item in LstOnlineAtts)
                                        {
                                            var stream = new System.IO.MemoryStream(item.FileBytes);
                                            parts.Add(new Refit.StreamPart(stream, item.FileName));
                                        }
                                    }
                                }
                                // Runs even when parts is empty, as neither the offline nor the
                                // online lookup is checked before the upload.
                                await _timesheetService.SubmitAttachment(parts, timesheetId, "TMESHT");
                                // The offline copies have no server key to delete them by; the
                                // detail page caches the server's copies instead.
                                await _timesheetService.RemoveOfflineAttachments(attachmentKey);
                            }
                            catch (Exception ex)
                            {
                                // The server already accepted this timesheet, but an attachment
                                // failure still keeps it out of SuccessIds, so its local draft is
                                // not deleted.
                                tsAPIErr = timesheet.TimesheetDate.ToString("yyyyMMdd") + " : " + ex.Message + "\r\n";
                            }
                        }
                        if (string.IsNullOrEmpty(tsAPIErr))
                        {
                            SuccessIds.Add(timesheet.Id);
                        }
                        else
                        {
                            batchErrorLog = batchErrorLog + tsAPIErr;
                        }
                    }
                    if (!string.IsNullOrEmpty(batchErrorLog))
                    {
                        // Throwing sends the run to ThrownExceptions, so the status-change
                        // pipeline below never runs after a partial failure.
                        throw new Exception(batchErrorLog);
                    }
                }
            }, canSubmit);

            // This runs only when Submit threw: validation failed, or at least one timesheet
            // failed. Only drafts recorded in SuccessIds are deleted locally, so failed ones, even
            // on the day of a sent one, stay in the list for a retry.
            Submit
                .ThrownExceptions
                .SelectMany(ex =>
                {
                    Interactions.LoadingFinished.Handle(Unit.Default).Subscribe();
                    // Only validation throws this type out of Submit; failures from the loop
                    // arrive as a plain Exception and map to null dates.
                    var apiEx = ex as SubmitTimesheetException;
                    if (apiEx != null)
                    {
                        return Interactions.LoadingError
                            .Handle(ex)
                            .Select(x => apiEx.ErrorDates);
                    }
                    return Interactions.LoadingError
                        .Handle(ex)
                        .Select(x => (IEnumerable<DateTime>)null);
                })
                .ObserveOn(RxApp.TaskpoolScheduler)
                .SelectMany(failedDates =>
                {
                    // The checked items are read after the failure, so a box toggled since the run
                    // started changes which drafts are considered.
                    var checkedTimesheets = this.Timesheets.Where(v => v.IsChecked);
                    List<CheckBoxTimesheetViewModel> timesheetsToBeDeleted = new List<CheckBoxTimesheetViewModel>();
                    foreach (var checkedTS in checkedTimesheets)
                    {
                        if (checkedTS.TimesheetStatus == TimesheetStatus.Draft)
                        {
                            // Each draft is matched by its own Id, so another draft of the same day
                            // that failed is kept.
                            if (SuccessIds.Contains(checkedTS.Timesheet.Id))
                            {
                                timesheetsToBeDeleted.Add(checkedTS);
                            }
                        }
                    }
                    // Deletes the sent drafts from local storage, then removes the same view
                    // models from Timesheets on the main thread.
                    return _timesheetService.
                            DeleteTimesheets(timesheetsToBeDeleted.Select(v => v.Timesheet.Id))
                            .ObserveOn(RxApp.MainThreadScheduler)
                            .Select(timesheets =>
                            {
                                this.Timesheets = this.Timesheets.Except(timesheetsToBeDeleted).ToList();
                                return Unit.Default;
                            });
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(x =>
                {
                    // When every listed timesheet was sent and removed, there is nothing left to
                    // retry, so the page returns to the root.
                    if (this.Timesheets == null ||
                        !this.Timesheets.Any()
                    )
                    {
                        return NavigationService.PopToRootPage(animate: true);
                    }
                    else
                        return Observable.Return(Unit.Default);
                })
                .Subscribe();

            // Runs only when a Submit run completes without throwing, meaning every checked
            // timesheet and its attachments went through.
            Submit
                .SelectMany(x =>
                {
                    // The Ids are taken from the items still checked now, which are the ones just
                    // sent.
                    var checkedTimesheets = this.Timesheets.Where(v => v.IsChecked)
                        .Select(v => v.Timesheet.Id);
                    // A failed status change is shown, and this pipeline stays for the next submit.
                    return _timesheetService.ChangeStatusTimesheet(checkedTimesheets, TimesheetStatus.Submitted)
                        .Catch((Exception ex) => Interactions.LoadingError.Handle(ex));
                })
                .SelectMany(x => Interactions.LoadingFinished.Handle(Unit.Default))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    // When all were checked, the list would be empty, so the page goes back to the
                    // root instead of showing it.
                    if (this.IsAllChecked)
                    {
                        Observable.Return(Unit.Default)
                        .InvokeCommand(this.GoBackToRoot);
                    }
                    else
                    {
                        // Keeps only the unchecked items and mirrors them into the SourceList, so
                        // the can-submit and all-checked observers follow the shortened list.
                        this.Timesheets = new List<CheckBoxTimesheetViewModel>(
                            this.Timesheets.Where(v => !v.IsChecked)
                        );
                        checkBoxTimesheets.Edit(v =>
                        {
                            v.Clear();
                            v.AddRange(this.Timesheets);
                        });
                    }
                });

            // Loads the user's drafts; the Do below only sees successful results, while errors go
            // through ThrownExceptions to the error interaction.
            GetTimesheets =
            ReactiveCommand.CreateFromObservable((Unit arg) => _timesheetService
                .GetMyDraftTimesheets());
            GetTimesheets
                .ThrownExceptions
                .SelectMany(ex => Interactions.LoadingError.Handle(ex))
                .Subscribe();
            GetTimesheets
                .Do(x =>
                {
                    // Replaces the list with fresh view models and refills the SourceList in one
                    // Edit, so observers get one change set rather than a clear followed by an
                    // add.
                    this.Timesheets = _mapper.Map<List<CheckBoxTimesheetViewModel>>(x);
                    checkBoxTimesheets.Edit(v =>
                    {
                        v.Clear();
                        v.AddRange(this.Timesheets);
                    });
                }).Subscribe();

            CheckAll = ReactiveCommand.Create(() =>
            {
                CheckOrUncheckAll();
            });
        }

        /// <summary>
        /// Toggles the whole list: if all are ticked, each is unticked; otherwise each one is
        /// ticked. Each item's Check command fires a change that updates IsAllChecked.
        /// </summary>
        private void CheckOrUncheckAll()
        {
            if (IsAllChecked == true)
                Timesheets.ForEach(x => x.Check.Execute(false).Subscribe());
            else
                Timesheets.ForEach(x => x.Check.Execute(true).Subscribe());
        }

        public bool IsAllChecked => _isAllChecked.Value;

        [Reactive]
        public List<CheckBoxTimesheetViewModel> Timesheets { get; private set; }

        public ReactiveCommand<Unit, Unit> CheckAll { get; }
        public ReactiveCommand<Unit, IEnumerable<Models.Timesheet>> GetTimesheets { get; }
        public ReactiveCommand<Unit, Unit> Submit { get; }
        public Interaction<SubmitTimesheetException, IEnumerable<DateTime>> DeleteTimesheetInteraction { get; }
        public override string Id { get; } = "Submit Timesheets";
    }
}
