using System;
using System.Linq;
using System.Threading;
using Acr.UserDialogs;
using MobileTimesheet.Commons;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Splat;
using System.Reactive.Linq;

namespace MobileTimesheet.Tests
{
    /// <summary>
    /// Starts the app headless as the Android head does, on a clean device pointed at the
    /// backend stand-in, and works it on the main loop.
    /// </summary>
    public abstract class AppTest : DeviceTest
    {
        protected AppTest()
        {
            Backend.UseTenantDirectory();
            // Dialogs left open by an earlier test are dismissed.
            for (var i = 0; i < 50 && DeviceDialogs.Answer("cancel"); i++) Thread.Sleep(20);
        }

        protected App App { get; private set; }

        /// <summary>A launch of the app: Android creates the main activity on the main thread.</summary>
        protected void Start()
        {
            Activity = new MobileTimesheet.Droid.MainActivity();
            MainLoop.Invoke(() => Activity.PerformCreate(null));
            App = (App)On(() => Application.Current);
            Idle();
        }

        protected MobileTimesheet.Droid.MainActivity Activity { get; private set; }

        protected static void Idle() => MainLoop.WaitForIdle();

        protected static Page Current => HeadlessPlatform.CurrentPage;

        protected static T On<T>(Func<T> function) => MainLoop.Invoke(function);

        protected static void Do(Action action)
        {
            MainLoop.Invoke(action);
            Idle();
        }

        /// <summary>Answers the dialog the app shows and returns what it asked.</summary>
        protected static string Answer(string text)
        {
            for (var i = 0; i < 100 && DeviceDialogs.Current == null; i++) Thread.Sleep(50);
            var message = DeviceDialogs.Current?.Message;
            Assert.True(DeviceDialogs.Answer(text), "no dialog was shown");
            Idle();
            return message;
        }

        /// <summary>The element of the shown page with that x:Name.</summary>
        protected static T Find<T>(string name) where T : Element => On(() => Current.FindByName<T>(name));

        /// <summary>Waits for what the app does over the network, then for the main loop.</summary>
        protected static void Until(Func<bool> condition) => While(() => !On(condition) && DeviceDialogs.Current == null);

        /// <summary>Waits up to 20 s while the app is busy, then for the main loop.</summary>
        private static void While(Func<bool> busy)
        {
            for (var i = 0; i < 400 && busy(); i++) Thread.Sleep(50);
            Idle();
        }

        protected static void UntilShown<TPage>()
        {
            Until(() => Current is TPage);
            Assert.True(On(() => Current is TPage), $"{On(() => Current)} is shown; dialog: {DeviceDialogs.Current?.Message}");
        }

        protected static TViewModel ViewModel<TViewModel>() => On(() => (TViewModel)Current.BindingContext);

        /// <summary>Taps, as a person does on the device console.</summary>
        protected static void Tap(string name)
        {
            // A command finishing on the thread pool keeps its button disabled a moment longer; a person waits for it.
            for (var i = 0; ; i++)
            {
                try { DeviceConsole.Execute("tap " + name); break; }
                catch (InvalidOperationException e) when (e.Message == "it is disabled" && i < 40) { Thread.Sleep(50); }
            }

            Idle();
        }

        protected static void Pick(string name, int index)
        {
            DeviceConsole.Execute($"pick {name} {index}");
            Idle();
        }

        /// <summary>Runs a view model command as a tap would; its errors go where the app sends them.</summary>
        protected static void Run<TParam, TResult>(ReactiveUI.ReactiveCommand<TParam, TResult> command, TParam parameter = default) =>
            Do(() => command.Execute(parameter).Subscribe(_ => { }, _ => { }));

        /// <summary>Shows a tab of the main page: 0 home, 1 my timesheets, 2 profile.</summary>
        protected void Tab(int index)
        {
            Watch();
            Do(() =>
            {
                var main = (TabbedPage)((NavigationPage)App.MainPage).CurrentPage;
                main.CurrentPage = main.Children[index];
            });
            Reloaded();
        }

        private MobileTimesheet.Modules.Timesheets.MyTimesheetsViewModel watched;
        private DateTime refreshedAt = DateTime.MaxValue;
        private readonly System.Collections.Generic.HashSet<string> unloaded = new System.Collections.Generic.HashSet<string>();

        /// <summary>Notes when My Timesheets' refresh returns and which of its four lists were reloaded after it.</summary>
        private void Watch()
        {
            var mine = On(() => ((App.MainPage as NavigationPage)?.RootPage as MobileTimesheet.Modules.MainPage)?.ViewModel?.MyTimesheetsViewModel);
            if (mine == null || mine == watched) return;
            watched = mine;
            var lists = new[] { "DraftTimesheets", "ConfirmedTimesheets", "ApprovedTimesheets", "CancelledTimesheets" };
            mine.RefreshTimesheets.Subscribe(_ => { refreshedAt = DateTime.Now; unloaded.UnionWith(lists); });
            mine.PropertyChanged += (_, e) =>
            {
                // The reload follows the last refresh result by a second at least; earlier loads are the page's own.
                if (DateTime.Now - refreshedAt > TimeSpan.FromSeconds(0.9)) unloaded.Remove(e.PropertyName);
            };
        }

        /// <summary>My Timesheets refreshes as it appears and reloads its lists a second later.</summary>
        protected void Reloaded()
        {
            Watch();
            Thread.Sleep(100);
            While(() => watched.RefreshTimesheets.IsExecuting.FirstAsync().Wait() || On(() => unloaded.Count > 0));
        }

        protected static MobileTimesheet.Services.Timesheet.ITimesheetService Timesheets =>
            Splat.Locator.Current.GetService<MobileTimesheet.Services.Timesheet.ITimesheetService>();

        /// <summary>A draft of the seed catalogs kept on the device, as the add page saves it.</summary>
        protected static MobileTimesheet.Models.Timesheet Draft(DateTime date, int from = 8, int to = 17)
        {
            var draft = new MobileTimesheet.Models.Timesheet
            {
                TimesheetDate = date,
                ProjectCode = "P100",
                ProjectName = "OFFSHORE PLATFORM A",
                Location = new MobileTimesheet.Models.Location { Code = "SPT", Description = "SEPAT" },
                Activity = new MobileTimesheet.Models.Activity { Code = "A1", Description = "1 - OFFSHORE WORK" },
                Shift = new MobileTimesheet.Models.Shift { Code = "DAY", Description = "8.00 AM TO 5.00 PM", IsInWorkingDay = true },
                WorkedHoursFrom = TimeSpan.FromHours(from),
                WorkedHoursTo = TimeSpan.FromHours(to),
                App1PostID = "S01"
            };
            Timesheets.AddTimesheet(draft).Wait();
            return draft;
        }

        protected void SignIn(string employee = "E1001", string password = "password1")
        {
            Start();
            Do(() =>
            {
                Find<Entry>("TenantIdEntry").Text = "DEMO";
                Find<Entry>("EmployeeNumberEntry").Text = employee;
                Find<Entry>("PasswordEntry").Text = password;
            });
            Do(() => ((IButtonController)Find<Button>("LoginButton")).SendClicked());
            Until(() => Current is MobileTimesheet.Modules.Calendars.CalendarPage);
            Settled();
        }

        /// <summary>
        /// Waits until the home tab has loaded its month, which rebuilds the stored timesheets.
        /// </summary>
        protected void Settled()
        {
            var home = On(() => ((App.MainPage as NavigationPage)?.RootPage as MobileTimesheet.Modules.MainPage)?.ViewModel?.CalendarViewModel);
            While(() => home != null && home.ChangeMonth.IsExecuting.FirstAsync().Wait());
        }
    }
}
