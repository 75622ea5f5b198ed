/*
 * Four tab identifiers for grouping timesheets: Draft, Confirmed, Approved, Cancelled.
 */
using MobileTimesheet.Models.Enums;
namespace MobileTimesheet.Modules.Timesheets
{
    public enum MyTimesheetTab
    {
        Draft,

        Confirmed,

        Approved,

        Cancelled
    }
}
