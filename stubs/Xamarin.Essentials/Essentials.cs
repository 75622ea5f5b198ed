// Stand-in for Xamarin.Essentials: the device APIs the app calls, kept in files of one
// device-data folder (FileSystem.AppDataDirectory) so a run or a test can start clean.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Xamarin.Forms.Platform.Android")]

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        private static string _appDataDirectory;

        /// <summary>The device-data folder; the host or a test sets it.</summary>
        public static string AppDataDirectory
        {
            // Xamarin.Essentials sets this path from the platform and offers no setter; this stub
            // takes DEVICE_DATA_DIR, or else a MobileTimesheetDevice folder under the temp path,
            // and lets it be reassigned.
            get => _appDataDirectory ??= Environment.GetEnvironmentVariable("DEVICE_DATA_DIR")
                ?? Path.Combine(Path.GetTempPath(), "MobileTimesheetDevice");
            set => _appDataDirectory = value;
        }

        internal static Dictionary<string, string> Load(string name)
        {
            var path = Path.Combine(AppDataDirectory, name);
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        internal static void Save(string name, Dictionary<string, string> values)
        {
            Directory.CreateDirectory(AppDataDirectory);
            File.WriteAllText(Path.Combine(AppDataDirectory, name), JsonConvert.SerializeObject(values));
        }
    }

    public static class Preferences
    {
        private const string FileName = "preferences.json";
        private static readonly object Gate = new object();

        public static string Get(string key, string defaultValue)
        {
            lock (Gate)
            {
                return FileSystem.Load(FileName).TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static bool Get(string key, bool defaultValue) => bool.TryParse(Get(key, (string)null), out var value) ? value : defaultValue;

        public static void Set(string key, string value)
        {
            lock (Gate)
            {
                var values = FileSystem.Load(FileName);
                // As on a device, a null value removes the key.
                if (value == null) values.Remove(key); else values[key] = value;
                FileSystem.Save(FileName, values);
            }
        }

        public static void Set(string key, bool value) => Set(key, value.ToString());

        public static void Remove(string key) => Set(key, null);
    }

    public static class SecureStorage
    {
        private const string FileName = "securestorage.json";
        private static readonly object Gate = new object();

        public static Task<string> GetAsync(string key)
        {
            lock (Gate)
            {
                return Task.FromResult(FileSystem.Load(FileName).TryGetValue(key, out var value) ? value : null);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            lock (Gate)
            {
                var values = FileSystem.Load(FileName);
                // This stub stores a null value, while Xamarin.Essentials throws
                // ArgumentNullException for one.
                values[key] = value;
                FileSystem.Save(FileName, values);
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (Gate)
            {
                var values = FileSystem.Load(FileName);
                var removed = values.Remove(key);
                FileSystem.Save(FileName, values);
                return removed;
            }
        }

        public static void RemoveAll()
        {
            lock (Gate)
            {
                FileSystem.Save(FileName, new Dictionary<string, string>());
            }
        }
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    /// <summary>
    /// Xamarin.Essentials reads network access from the device and gives it no setter; here the
    /// tests set it.
    /// </summary>
    public static class Connectivity
    {
        /// <summary>Internet unless the device is set offline.</summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public static class VersionTracking
    {
        private const string FileName = "versiontracking.json";

        public static bool IsFirstLaunchEver { get; private set; }

        /// <summary>
        /// Xamarin.Essentials takes the current version from the app package; this stub reads the
        /// entry assembly's version instead.
        /// </summary>
        public static string CurrentVersion => (Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0)).ToString(3);

        public static string CurrentBuild => (Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0)).Build.ToString();

        private static string _trackedFolder;

        /// <summary>A new launch of the app (Platform.Init) tracks anew.</summary>
        internal static void BeginLaunch() => _trackedFolder = null;

        /// <summary>Records this launch, once per launch; the first launch on a clean device folder is the first ever.</summary>
        public static void Track()
        {
            if (_trackedFolder == FileSystem.AppDataDirectory) return;
            _trackedFolder = FileSystem.AppDataDirectory;
            var values = FileSystem.Load(FileName);
            IsFirstLaunchEver = !values.ContainsKey("launched");
            values["launched"] = CurrentVersion;
            FileSystem.Save(FileName, values);
        }
    }
}
