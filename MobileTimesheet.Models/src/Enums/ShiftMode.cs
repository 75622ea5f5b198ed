/*
 * Day and night shift modes, labelled through Description attributes.
 */
using System.ComponentModel;

namespace MobileTimesheet.Models.Enums
{
    public enum ShiftMode
    {
        [Description("DAY")]
        Day,
        [Description("NIGHT")]
        Night
    }
}
