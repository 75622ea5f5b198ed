/*
 * Declares the app's timesheet operations. These cover local add, edit, delete and status changes
 * keyed by the Guid Id, lookups by status or date, submission and cancellation against the
 * backend, and validation. Attachments are kept offline under a string key or online under the
 * backend's file keys.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using MobileTimesheet.Models;
using MobileTimesheet.Models.Enums;
using Refit;

namespace MobileTimesheet.Services.Timesheet
{
    public interface ITimesheetService
    {
        IObservable<Unit> AddTimesheet(Models.Timesheet timesheet);
        IObservable<Unit> EditTimesheet(Models.Timesheet timesheet);
        IObservable<Unit> ConfirmAllTimesheets();
        /// <summary>
        /// Two overloads: one filters by status, the other by a date.
        /// </summary>
        IObservable<IEnumerable<Models.Timesheet>> GetMyTimesheets(TimesheetStatus timesheetStatus);
        IObservable<IEnumerable<Models.Timesheet>> GetMyTimesheets(DateTime currentDate);
        IObservable<IEnumerable<Models.Timesheet>> GetMyDraftTimesheets();
        IObservable<IEnumerable<Models.Timesheet>> GetMySubmittedTimesheets();
        IObservable<IEnumerable<Models.Timesheet>> GetMyApprovedTimesheets();
        IObservable<IEnumerable<Models.Timesheet>> GetMyCancelledTimesheets();
        IObservable<IEnumerable<Models.Timesheet>> GetMyTimesheetsInAMonth(DateTime currentDate);
        IObservable<IEnumerable<Models.Timesheet>> GetAllTimesheets();
        IObservable<IEnumerable<Models.Timesheet>> RefreshTimesheets();
        /// <summary>
        /// Each local change has a single and a batch form taking Guids, the device-side Id rather
        /// than the backend Pk.
        /// </summary>
        IObservable<Unit> ChangeStatusTimesheet(Guid timesheetId, TimesheetStatus timesheetStatus);
        IObservable<Unit> ChangeStatusTimesheet(IEnumerable<Guid> timesheetIds, TimesheetStatus timesheetStatus);
        IObservable<Unit> DeleteTimesheet(Guid timesheetId);
        IObservable<Unit> DeleteTimesheets(IEnumerable<Guid> timesheetIds);
        IObservable<Models.Timesheet> GetNextTimesheet(Guid currentTimesheetId);
        IObservable<Models.Timesheet> GetPrevTimesheet(Guid currentTimesheetId);
        /// <summary>
        /// Submitting one day yields one string; submitting several yields a sequence of strings.
        /// </summary>
        IObservable<string> SubmitTimesheet(Models.Timesheet timesheet);
        IObservable<IEnumerable<string>> SubmitTimesheets(IEnumerable<Models.Timesheet> timesheets);
        IObservable<Unit> CancelTimesheet(Models.Timesheet timesheet);
        /// <summary>
        /// Validating a batch is synchronous, while validating one day returns a Task.
        /// </summary>
        void ValidateTimesheets(IEnumerable<Models.Timesheet> timesheets);
        Task ValidateTimesheet(Models.Timesheet timesheet);
        /// <summary>
        /// Offline attachments are addressed by string keys and ids. Online ones use the long
        /// filePk and fileName that DeleteAttachmentRequest carries.
        /// </summary>
        IObservable<Unit> AddOfflineAttachments(string attachmentKey, IEnumerable<Attachment> attachments);
        IObservable<Unit> RemoveOfflineAttachments(string attachmentKey);
        IObservable<Unit> RemoveOfflineAttachment(string attachmentKey, string attachmentId);
        IObservable<IEnumerable<Attachment>> GetOnlineAttachments(string docRef, string docCode);
        IObservable<IEnumerable<Attachment>> GetOfflineAttachments(string attachmentKey);
        IObservable<Attachment> GetAttachmentDetail(long filePk);
        IObservable<Unit> RemoveOnlineAttachment(long filePk, string fileName);
        /// <summary>
        /// StreamPart is Refit's type, the same one that ITimesheetApi.SubmitAttachments posts.
        /// </summary>
        IObservable<Unit> SubmitAttachment(IEnumerable<StreamPart> streamParts, string docRef, string docCode);
    }
}
