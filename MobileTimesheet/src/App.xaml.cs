/*
 * Sets up the Xamarin.Forms application. The constructor registers the Syncfusion license, loads
 * the XAML, forces the light theme and runs AppBootstrapper, then uses the navigation view from
 * the Splat locator as the main page. OnStart records the launch version, wipes secure storage on
 * the very first launch, and starts App Center analytics and crash reporting. DisplayUpdateAlert
 * words its update prompt, and decides whether declining closes the app, from _isUpdateRequired.
 */
using MobileTimesheet.Converters;
using Sextant.XamForms;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Splat;
using ReactiveUI;
using Akavache;
using MobileTimesheet.Models;
using System.Reactive.Linq;
using MobileTimesheet.Interfaces;
using Xamarin.Forms;
using System.Threading.Tasks;
using AutoMapper;
using Rg.Plugins.Popup.Pages;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter;
using Syncfusion.Licensing;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace MobileTimesheet
{
    public partial class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// Chooses between the mandatory and optional update prompt in DisplayUpdateAlert.
        /// </summary>
        private readonly bool _isUpdateRequired;

        public App()
        {

            SyncfusionLicenseProvider.RegisterLicense("{SYNCFUSION_LICENSE_KEY}");
            InitializeComponent();
            Xamarin.Forms.Application.Current.UserAppTheme = OSAppTheme.Light;
            // The main page is read from the Splat locator on the next line, so the bootstrapper
            // runs first.
            new AppBootstrapper();
            MainPage = Locator.Current.GetNavigationView();
        }

        protected override void OnStart()
        {
            // Track must run before IsFirstLaunchEver is read, because the flag comes from the
            // launch history it records.
            VersionTracking.Track();

            if (VersionTracking.IsFirstLaunchEver)
            {
                // Only on the first launch ever, so secure values left behind by an earlier
                // install are not reused.
                SecureStorage.RemoveAll();
            }

            AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Verbose;

            AppCenter.Start("ios={IOS_APP_SECRET};" +
              "android={ANDROID_APP_SECRET}",
                    typeof(Analytics), typeof(Crashes));
            // Returning false sends crash reports without asking the user first.
            Crashes.ShouldAwaitUserConfirmation = () => { return false; };



            var cache = Akavache.BlobCache.LocalMachine;

            cache.GetOrFetchObject("TEST_KEY", () => new List<Timesheet>().ToObservable())
                .Do(d => cache.InsertObject("TEST_KEY", d));


        }

        protected override void OnSleep()
        {

        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        /// <summary>
        ///  Displays the appropriate page if version is old, or latest
        /// </summary>
        /// <param name="isLatest">true = latest version or false = old version</param>
        private async Task DisplayUpdateAlert(bool isLatest)
        {
            if (!isLatest)
            {
                var message = _isUpdateRequired ? "There is a new version available for download! Please update the app to continue" : "There is a new version available for download!";
                bool result;
                if (_isUpdateRequired)
                    result = await MainPage.DisplayAlert("New Version Available", message, "Update", "Close");
                else
                    result = await MainPage.DisplayAlert("New Version Available", message, "Update", "Later");
                // A false result means Close or Later was tapped, and only a required update then
                // quits the app; tapping Update leads to no further action here.
                if (!result && _isUpdateRequired)
                    DependencyService.Get<IApplicationMethod>().CloseApplication();
            }


        }



    }
}
