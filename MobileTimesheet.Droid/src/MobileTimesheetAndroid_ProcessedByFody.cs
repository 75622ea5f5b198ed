/*
 * Declares an internal class that holds two version strings as compile-time constants.
 */
#pragma warning disable

internal class MobileTimesheetAndroid_ProcessedByFody
    {
        internal const string FodyVersion      = "6.6.3.0";
        internal const string ReactiveUI       = "18.2.9.40780";
    }
