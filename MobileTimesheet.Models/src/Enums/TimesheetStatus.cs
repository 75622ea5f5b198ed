/*
 * Lists the states a timesheet can carry, from draft through approval, rejection, cancellation,
 * invoicing and processing. Every member except Ignored has a Description attribute with a
 * readable label.
 */
using System.ComponentModel;

namespace MobileTimesheet.Models.Enums
{
    /// <summary>
    /// Members take implicit values from zero in declaration order, so inserting one shifts the
    /// numbers of every member after it.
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
        /// Ignored has no Description attribute, so any lookup that reads that attribute finds none
        /// for this member.
        /// </summary>
        Ignored,
        [Description("Accepted")] Accepted,
        [Description("Updated")] Updated,
        [Description("Processed")] Processed,
        [Description("Failed")] Failed,
        [Description("Updating")] Updating,
        [Description("Auto Confirm")] AutoConfirm,
        [Description("Booked")] Booked,
        [Description("Recall")] Recall,
        [Description("Declined")] Declined,
        [Description("First Party Rejected")] FIRST_PARTY_REJECTED,
        [Description("Second Party Rejected")] SECOND_PARTY_REJECTED,
        [Description("Invoiced")] INVOICED,
        [Description("Return To Draft")] RETURN_TO_DRAFT,
        [Description("Invalid")] INVALID
    }
}
