/*
 * Shared format string: two-digit 12-hour clock hours, then two-digit minutes, with no separator.
 */
namespace MobileTimesheet.Models.Constants
{
    public static class TimeConstants
    {
        public const string TimeFormat = "hhmm";
    }
}
