/*
 * Describes the backend's REST endpoints for Refit, which builds the client that ApiService hands
 * out. Each method maps to one route and returns an observable of the deserialized body.
 */
using System;
using System.Collections.Generic;
using MobileTimesheet.Models;
using MobileTimesheet.Models.Requests;
using MobileTimesheet.Models.Responses;
using Refit;

namespace MobileTimesheet.Services
{
    /// <summary>
    /// The timesheet REST API; every call but Login carries the session's bearer token.
    /// </summary>
    [Headers("Authorization: Bearer")]
    public interface ITimesheetApi
    {
        /// <summary>
        /// The Bearer header set on the interface applies to each method, this one included. Refit
        /// gets the token from the AuthorizationHeaderValueGetter set in ApiService.
        /// </summary>
        [Post("/api/login")]
        IObservable<LoginResponse> Login([Body] LoginRequest loginRequest);

        [Post("/api/profile")]
        IObservable<User> GetProfile([Body] ProfileRequest profileRequest);

        [Get("/api/shifts")]
        IObservable<IList<Shift>> GetShifts();

        [Get("/api/projects")]
        IObservable<IList<Project>> GetProjects();

        [Get("/api/locations")]
        IObservable<IList<Location>> GetLocations();

        [Get("/api/overtimes")]
        IObservable<IList<Overtime>> GetOvertimes();

        /// <summary>
        /// Submit and cancel take lists, so several days go in one request.
        /// </summary>
        [Post("/api/timesheets")]
        IObservable<SubmitTimesheetResponse> SubmitTimesheet([Body] List<SubmitTimesheetRequest> submitTimesheetRequest);

        [Post("/api/timesheets/cancel")]
        IObservable<SubmitTimesheetResponse> CancelTimesheet([Body] List<CancelTimesheetRequest> request);

        [Post("/api/timesheets/search")]
        IObservable<IEnumerable<TimesheetResponse>> GetTimesheets([Body] GetTimesheetRequest request);

        /// <summary>
        /// docRef and docCode fill the two path segments of the route.
        /// </summary>
        [Get("/api/attachments/{docRef}/{docCode}")]
        IObservable<IEnumerable<Attachment>> GetAttachments(string docRef, string docCode);

        [Get("/api/attachments/file/{filePk}")]
        IObservable<Attachment> GetAttachmentDetail(long filePk);

        [Post("/api/attachments/delete")]
        IObservable<AttachmentResponse> DeleteAttachment([Body] List<DeleteAttachmentRequest> request);

        /// <summary>
        /// Sent as multipart form data: the streams go as parts named files, and employeeCode,
        /// docRef and docCode go as form fields.
        /// </summary>
        [Multipart]
        [Post("/api/attachments")]
        IObservable<AttachmentResponse> SubmitAttachments(string employeeCode, [AliasAs("files")] List<StreamPart> streams, string docRef, string docCode);

        [Get("/api/supervisors")]
        IObservable<IList<Supervisor>> GetSupervisors();
    }
}
