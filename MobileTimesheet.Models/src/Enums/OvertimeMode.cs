/*
 * Overtime categories; each member's Description attribute carries its upper-case display label.
 */
using System.ComponentModel;

namespace MobileTimesheet.Models.Enums
{
    public enum OvertimeMode
    {
        [Description("NORMAL")] Normal,
        [Description("OFF DAY")] OffDay,
        [Description("PUBLIC HOLIDAY")] PublicHoliday,
        [Description("DAILY STAFF")] DailyStaff
    }
}
