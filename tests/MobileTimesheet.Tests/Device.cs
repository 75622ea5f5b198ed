using System;
using System.IO;
using Xunit;

// Headless tests share static state (device folder, Locator): run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MobileTimesheet.Tests
{
    /// <summary>
    /// Gives each test a clean device-data folder for the Essentials and Akavache stand-ins.
    /// </summary>
    public abstract class DeviceTest
    {
        protected DeviceTest()
        {
            Xamarin.Essentials.FileSystem.AppDataDirectory = Path.Combine(Path.GetTempPath(), "mt-tests", Guid.NewGuid().ToString("N"));
            Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
        }
    }
}
