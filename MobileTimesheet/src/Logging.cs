using System;
using System.ComponentModel;
using Microsoft.AppCenter.Crashes;
using Splat;

namespace MobileTimesheet
{
    /// <summary>
    /// Splat logger of the app: messages go to the debug log, errors to AppCenter's crash
    /// reports.
    /// </summary>
    public class AppCenterLogger : ILogger
    {
        public LogLevel Level { get; set; } = LogLevel.Warn;

        public void Write(string message, LogLevel logLevel) => System.Diagnostics.Debug.WriteLine($"[{logLevel}] {message}");

        public void Write(Exception exception, string message, LogLevel logLevel)
        {
            Write($"{message}: {exception}", logLevel);
            if (logLevel >= LogLevel.Error)
            {
                Crashes.TrackError(exception);
            }
        }

        public void Write(string message, Type type, LogLevel logLevel) => Write($"{type.Name}: {message}", logLevel);

        public void Write(Exception exception, string message, Type type, LogLevel logLevel) => Write(exception, $"{type.Name}: {message}", logLevel);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Write([Localizable(false)] string message, [Localizable(false)] Type type, LogLevel logLevel, Exception exception) => Write(exception, message, type, logLevel);
    }

    /// <summary>
    /// The app is never running inside a unit test runner, nor in a designer.
    /// </summary>
    public class SplatModeDetector : IModeDetector
    {
        public bool? InUnitTestRunner() => false;
    }
}
