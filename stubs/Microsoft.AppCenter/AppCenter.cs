// Stand-in for Microsoft.AppCenter (analytics and crash reporting service, not rebuilt): the
// calls are recorded and written to the local log; nothing is sent anywhere.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.AppCenter
{
    public enum LogLevel
    {
        Verbose = 2,
        Debug,
        Info,
        Warn,
        Error,
        Assert,
        None = 99
    }

    public static class AppCenter
    {
        public static LogLevel LogLevel { get; set; } = LogLevel.Assert;

        public static bool Configured { get; private set; }

        public static IReadOnlyList<Type> Services { get; private set; } = new Type[0];

        public static void Start(string appSecret, params Type[] services)
        {
            Configured = true;
            Services = services;
            Trace.WriteLine($"AppCenter (local only): started with {services.Length} service(s)");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static List<string> Events { get; } = new List<string>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            Events.Add(name);
            Trace.WriteLine($"AppCenter (local only): event {name}");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static Func<bool> ShouldAwaitUserConfirmation { get; set; }

        public static List<Exception> Errors { get; } = new List<Exception>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Errors.Add(exception);
            Trace.WriteLine($"AppCenter (local only): error {exception.Message}");
        }
    }
}
