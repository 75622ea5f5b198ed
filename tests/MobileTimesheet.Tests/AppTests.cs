/*
 * Drives the whole app through the AppTest helpers against the seed server. It checks which page a
 * clean or a signed-in device starts on, what the login form needs, and how server and local
 * errors reach the user as dialogs. Answer("ok") yields the open dialog's message, as the
 * assertions compare it with the server's texts, and Current is the page on screen. The second
 * group checks the status legend popup, and a calendar refresh that fails first for lack of
 * network and then for an unreachable tenant server.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using MobileTimesheet.Controls;
using System.Reactive.Linq;
using MobileTimesheet.Modules;
using MobileTimesheet.Modules.Calendars;
using MobileTimesheet.Modules.Profiles;
using MobileTimesheet.Modules.Timesheets;
using MobileTimesheet.Services.Employee.Authentication;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MobileTimesheet.Tests
{
    public class StartAndLoginTests : AppTest
    {
        [Fact]
        public void ACleanDeviceStartsOnLogin()
        {
            Start();
            Assert.IsType<LoginPage>(Current);
            // On a clean device the tenant field shows and the offline switch stays hidden;
            // OfflineLoginFollowsAnOnlineOne sees that switch only after an earlier online
            // sign-in.
            Assert.True(Find<View>("TenantIdEntry").IsVisible);
            Assert.False(Find<View>("OfflineSwitchContainer").IsVisible);
        }

        [Fact]
        public void LoginWithATenantReachesTheThreeTabs()
        {
            SignIn();

            var main = Assert.IsType<MainPage>(On(() => ((NavigationPage)App.MainPage).CurrentPage));
            Assert.Equal(new[] { typeof(CalendarPage), typeof(MyTimesheetsPage), typeof(ProfilePage) }, On(() => main.Children.Select(c => c.GetType()).ToArray()));
            Assert.IsType<CalendarPage>(Current);
            // Aisyah Rahman is the name the seed server returns for E1001.
            Assert.Equal("Aisyah Rahman", Find<Label>("EmployeeNameLabel").Text);

            // A signed-in user starts on the tabs next time.
            Start();
            Assert.IsType<CalendarPage>(Current);
        }

        [Fact]
        public void LoginNeedsBothFields()
        {
            Start();
            Assert.False(Find<Button>("LoginButton").IsEnabled);
            Do(() => Find<Entry>("EmployeeNumberEntry").Text = "E1001");
            Assert.False(Find<Button>("LoginButton").IsEnabled);
            Do(() => Find<Entry>("PasswordEntry").Text = "x");
            Assert.True(Find<Button>("LoginButton").IsEnabled);
        }

        [Fact]
        public void AWrongPasswordShowsTheServersMessage()
        {
            SignIn(password: "wrong");

            Assert.Equal("Incorrect user ID or password", Answer("ok"));
            Assert.IsType<LoginPage>(Current);
        }

        [Fact]
        public void AnEndedSessionGoesBackToLoginAndSignsInAgain()
        {
            SignIn();
            // The server no longer knows the session's token: the next launch's first call is refused.
            Xamarin.Essentials.SecureStorage.SetAsync("ACCESS_TOKEN_KEY", "expired").Wait();
            // The server's middleware answers 401 to any bearer token its login never issued, so
            // "expired" fails this launch's first API call and the dialog text carries that
            // status.
            Start();
            Assert.Contains("401", Answer("ok"));
            UntilShown<LoginPage>();

            Do(() =>
            {
                Find<Entry>("EmployeeNumberEntry").Text = "E1001";
                Find<Entry>("PasswordEntry").Text = "password1";
            });
            Tap("LoginButton");
            UntilShown<CalendarPage>();
        }

        [Fact]
        public void ALoginThatCannotBeSavedIsShownAndTheNextOneGoesOn()
        {
            Start();
            // The device's preferences cannot be written.
            var preferences = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "preferences.json");
            // With a directory at the preferences.json path, the stub's File.WriteAllText throws
            // and its File.Exists check reads as no file, so saving the login fails while reads
            // see empty preferences.
            System.IO.File.Delete(preferences);
            System.IO.Directory.CreateDirectory(preferences);
            Do(() =>
            {
                Find<Entry>("TenantIdEntry").Text = "DEMO";
                Find<Entry>("EmployeeNumberEntry").Text = "E1001";
                Find<Entry>("PasswordEntry").Text = "password1";
            });
            Tap("LoginButton");
            // Only a dialog is required here, whatever its text, and the login page stays.
            Assert.NotNull(Answer("ok"));
            Assert.IsType<LoginPage>(Current);

            // Removing the directory lets the save succeed; the entries typed before are still in
            // the form, so a second tap signs in.
            System.IO.Directory.Delete(preferences);
            Tap("LoginButton");
            UntilShown<CalendarPage>();
        }

        [Fact]
        public void OfflineLoginFollowsAnOnlineOne()
        {
            SignIn();
            On(() => Locator.Current.GetService<IAuthenticationService>().Logout().Wait());

            Start();
            Assert.True(Find<View>("OfflineSwitchContainer").IsVisible);
            Do(() =>
            {
                Find<Switch>("OfflineSwitch").IsToggled = true;
                Find<Entry>("EmployeeNumberEntry").Text = "E1001";
                Find<Entry>("PasswordEntry").Text = "wrong";
            });
            Do(() => ((IButtonController)Find<Button>("LoginButton")).SendClicked());
            // Offline, a wrong password yields the same message as the server's login refusal.
            Assert.Equal("Incorrect user ID or password", Answer("ok"));

            Do(() => Find<Entry>("PasswordEntry").Text = "password1");
            Do(() => ((IButtonController)Find<Button>("LoginButton")).SendClicked());
            Assert.IsType<CalendarPage>(Current);
            Assert.Equal("Aisyah Rahman", Find<Label>("EmployeeNameLabel").Text);
        }
    }

    public class HomeTests : AppTest
    {
        [Fact]
        public void TheLegendShowsTheStatusesAndClosesByButtonOrBack()
        {
            SignIn();
            Tap("InfoButton");
            Assert.IsType<LegendPopupPage>(Current);
            // The screen dump lists the legend's five statuses in this order, between its title
            // and the Close button.
            Assert.Contains("text: Legend | Draft | Submitted / pending approval | Approved | Rejected | Cancelled | Close", DeviceConsole.Screen());
            Tap("Close");
            Assert.IsType<CalendarPage>(Current);

            Tap("InfoButton");
            // The device back key also closes the popup.
            DeviceConsole.Execute("back");
            Idle();
            Assert.IsType<CalendarPage>(Current);
        }

        [Fact]
        public void AFailedRefreshShowsOneErrorAndKeepsTheDrafts()
        {
            SignIn();
            Draft(DateTime.Today);
            DeviceConsole.Execute("network off");
            DeviceConsole.Execute("refresh CalendarRefreshView");
            Assert.Equal("Please check your internet connection.", Answer("ok"));
            // No second dialog follows the answered one, so a failed refresh reports once.
            Assert.Null(DeviceDialogs.Current);

            // The tenant's server is down: its error shows and the cached drafts stay.
            DeviceConsole.Execute("network on");
            // Nothing listens on port 1 of the loopback address, so the connection is refused and
            // the dialog's text says so.
            Xamarin.Essentials.SecureStorage.SetAsync("URI_KEY", "http://127.0.0.1:1").Wait();
            DeviceConsole.Execute("refresh CalendarRefreshView");
            Assert.Contains("refused", Answer("ok"));
            // The draft made at the start is still among the local drafts after both failures.
            Assert.Single(Timesheets.GetMyDraftTimesheets().Wait());
        }
    }
}
