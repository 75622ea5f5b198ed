/*
 * Leave activity codes, each tagged with a Description attribute holding its upper-case readable
 * label.
 */
using System.ComponentModel;

namespace MobileTimesheet.Models.Enums
{
    public enum ActivityLeaveCode
    {
        [Description("COMPASSIONATE LEAVE")]CL,
        [Description("HOSPITALIZATION LEAVE")]HL,
        [Description("MEDICAL LEAVE")]ML,
        [Description("UNPAID LEAVE")]UPL,
    }
}
