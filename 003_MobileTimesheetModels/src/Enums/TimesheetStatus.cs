using System.ComponentModel;

namespace MobileTimesheet.Models.Enums
{
    /// <summary>
    /// Approval statuses; Description holds the display text for each.
    /// </summary>
    public enum TimesheetStatus
    {
        [Description("Draft")] Draft,
        [Description("Submitted")] Submitted,
        [Description("Approved")] Approved,
        [Description("Rejected")] Rejected,
        [Description("Cancelled")] Cancelled,
        [Description("Cancellation Requested")] CancellationRequested,
        [Description("Confirmed")] Confirmed,
        [Description("Pending")] Pending,
        [Description("Pending Final")] PendingFinal,
        [Description("Pending Resubmit")] PendingResubmit,
        [Description("Pending Next Approval")] PendingNext,
        /// <summary>
        /// The only status without a Description, so any lookup of that attribute finds nothing
        /// here.
        /// </summary>
        Ignored
    }
}
