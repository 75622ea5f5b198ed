using System;
using System.Collections.Generic;
using MobileTimesheet.Models.Enums;
using MobileTimesheet.Models.Requests;

namespace MobileTimesheet.Models.Responses
{
    public class LoginResponse
    {
        public string Token { get; set; }
        public string Id { get; set; }
        public string EmployeeNumber { get; set; }
        public string Name { get; set; }
        public string Department { get; set; }
        public string Position { get; set; }
        public bool IsOffline { get; set; }
    }

    public class ErrorResponse
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// One entry of the tenant directory: the tenant id and its API base URL.
    /// </summary>
    public class TenantIDUrlResponses
    {
        public string key { get; set; }
        public string value { get; set; }
    }

    public class SubmitTimesheetResponse
    {
        public string DocRef { get; set; }
        public IEnumerable<ErrorSubmitTimesheetResponse> Errors { get; set; }
    }

    public class ErrorSubmitTimesheetResponse
    {
        public string Message { get; set; }
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// A stored day as the backend sends it back: the submitted request with its status.
    /// </summary>
    public class TimesheetResponse : SubmitTimesheetRequest
    {
        public TimesheetStatus Status { get; set; }
        public string DocRef { get; set; }
        public string CancelRemark { get; set; }
        public bool IsCancelRequested { get; set; }
        public string ApproverComment { get; set; }
    }

    public class AttachmentResponse
    {
        public string Message { get; set; }
    }
}
