/*
 * Configures the app at startup. The constructor sets the Rx error handler and the Akavache cache,
 * then registers the AutoMapper instance, services and views in Splat's Locator, and finally picks
 * the first page. Order matters: RegisterViews already resolves the navigation and authentication
 * services, so RegisterServices must run before it. The cache is set up before any of those lazy
 * singletons is first created. The static RegisterLogoutObservable swaps in a fresh logout subject
 * and disposable container, which BaseViewModel picks up when each view model is constructed.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Acr.UserDialogs;
using AutoMapper;
using MobileTimesheet.Commons;
using MobileTimesheet.MapperProfiles;
using MobileTimesheet.Models;
using MobileTimesheet.Modules;
using MobileTimesheet.Modules.Calendars;
using MobileTimesheet.Modules.Profiles;
using MobileTimesheet.Modules.Timesheets;
using MobileTimesheet.Services;
using MobileTimesheet.Services.Calendar;
using MobileTimesheet.Services.Employee.Authentication;
using MobileTimesheet.Services.Employee.Profile;
using MobileTimesheet.Services.Timesheet;
using MobileTimesheet.Services.Timesheet.Overtime;
using MobileTimesheet.Services.Timesheet.Project;
using MobileTimesheet.Services.Timesheet.Shift;
using MobileTimesheet.Services.Timesheet.Supervisor;
using Syreto.Services;
using MobileTimesheet.Services.EventArgs;
using Syreto.Services.Interfaces;
using ReactiveUI;
using Splat;
using Akavache;

using Sextant;
using Sextant.XamForms;

namespace MobileTimesheet
{
    public class AppBootstrapper
    {
        #region Constructors

        public AppBootstrapper()
        {
            // Set before anything else so that ReactiveUI objects created later send their
            // unhandled errors to NavigationExceptionHandler.
            RxApp.DefaultExceptionHandler = new NavigationExceptionHandler();
            Akavache.Registrations.Start("PeopleTimesheet");
            BlobCache.ApplicationName = "PeopleTimesheet";
            // Dates read back from the cache come back as UTC values, so stored times compare the
            // same whatever the device's time zone.
            BlobCache.ForcedDateTimeKind = DateTimeKind.Utc;
            BlobCache.EnsureInitialized();
            RegisterMapper();
            RegisterServices();
            RegisterViews();
            Locator.CurrentMutable.RegisterConstant(new AppCenterLogger(), typeof(ILogger));
            ModeDetector.OverrideModeDetector(new SplatModeDetector());
        }

        #endregion

        private void RegisterMapper()
        {
            // The configuration is built eagerly, but the mapper is created only on first resolve;
            // the lambda returns IMapper, so that is the type it is registered under.
            var mapper = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<TimesheetProfile>();
            });

            Locator.CurrentMutable.RegisterLazySingleton(() => mapper.CreateMapper());
        }

        private void RegisterViews()
        {
            // RegisterParameterViewStackService adds IParameterViewStackService to the locator,
            // which is why it can be resolved just below. Each RegisterView pairs a page with its
            // view model, so pushing that view model builds the page.
            Locator.CurrentMutable.RegisterNavigationView<NavigationView>(() =>
                                                                              new NavigationView(RxApp.MainThreadScheduler,
                                                                                                 RxApp.TaskpoolScheduler,
                                                                                                 ReactiveUI.ViewLocator.Current))
                   .RegisterParameterViewStackService()
                   .RegisterView<LoginPage, LoginViewModel>()
                   .RegisterView<MainPage, MainViewModel>()
                   .RegisterView<CalendarPage, CalendarViewModel>()
                   .RegisterView<ProfilePage, ProfileViewModel>()

                   // Timesheet View
                   .RegisterView<MyTimesheetsPage, MyTimesheetsViewModel>()
                   .RegisterView<DetailTimesheetPage, DetailTimesheetViewModel>()
                   .RegisterView<AddTimesheetPage, AddTimesheetViewModel>()
                   .RegisterView<SubmitTimesheetsPage, SubmitTimesheetsViewModel>()
                   .RegisterView<CopyTimesheetPage, CopyTimesheetViewModel>();

            var navigationService = Locator.Current.GetService<IParameterViewStackService>();

            // Decides the root page once: a true IsLogin pushes MainViewModel and false pushes
            // LoginViewModel, each with the reset-stack flag set. This is the first resolve of
            // IAuthenticationService, so its lazy singleton is created here.
            Locator.Current.GetService<IAuthenticationService>()
                   .IsLogin()
                   .SelectMany(isLogin => isLogin ?
                                   navigationService.PushPage(new MainViewModel(navigationService), null, true)
                                   : navigationService.PushPage(new LoginViewModel(navigationService), null, true))
                    .Subscribe();
        }

        private void RegisterServices()
        {
            // Each factory runs on the first GetService for its interface, and that same instance
            // is returned afterwards.
            Locator.CurrentMutable.RegisterLazySingleton(() => Acr.UserDialogs.UserDialogs.Instance, typeof(IUserDialogs));

            Locator.CurrentMutable.RegisterLazySingleton(() => new CalendarService(null,null), typeof(ICalendarService));
            Locator.CurrentMutable.RegisterLazySingleton(() => new AuthenticationService(null), typeof(IAuthenticationService));
            Locator.CurrentMutable.RegisterLazySingleton(() => new OvertimeService(null), typeof(IOvertimeService));
            Locator.CurrentMutable.RegisterLazySingleton(() => new LocalTimesheetService(null,null, null, null, null,null,null,null), typeof(ITimesheetService));
            Locator.CurrentMutable.RegisterLazySingleton(() => new ProfileService(null, null), typeof(IProfileService));
            Locator.CurrentMutable.RegisterLazySingleton(() => new ShiftService(null), typeof(IShiftService));
            Locator.CurrentMutable.RegisterLazySingleton(() => new ProjectService(null), typeof(IProjectService));
            Locator.CurrentMutable.RegisterLazySingleton(() => new SupervisorService(null), typeof(ISupervisorService));
            Locator.CurrentMutable.RegisterLazySingleton(() =>
            {   
                return new HttpHelper(null);
            }, typeof(IHttpHelper));

            Locator.CurrentMutable.RegisterLazySingleton(() =>
            {
                return  new ApiService<ITimesheetApi>(TimeSpan.FromMinutes(1), null);
            }, typeof(IApiService<ITimesheetApi>));


        }

        /// <summary>
        /// Clears every registration of the three logout types, so GetService returns null for them
        /// until RegisterLogoutObservable runs again.
        /// </summary>
        public static void RemoveLogoutObservable()
        {
            Locator.CurrentMutable.UnregisterAll<CompositeDisposable>();
            Locator.CurrentMutable.UnregisterAll<ISubject<LogoutEventArgs>>();
            Locator.CurrentMutable.UnregisterAll<IObservable<LogoutEventArgs>>();
        }

        /// <summary>
        /// An AsyncSubject emits only its last value, only once it completes, and then replays it
        /// to every later subscriber, so a used subject is replaced rather than reset. View models
        /// resolve these at construction, so this must run before the view models that should react
        /// to logout are created.
        /// </summary>
        public static void RegisterLogoutObservable()
        {
            RemoveLogoutObservable();

            var logoutSubject = new AsyncSubject<LogoutEventArgs>();

            Locator.CurrentMutable.RegisterLazySingleton((() => logoutSubject as ISubject<LogoutEventArgs>));
            // Both interfaces resolve to the same subject instance.
            Locator.CurrentMutable.RegisterLazySingleton((() => logoutSubject as IObservable<LogoutEventArgs>));
            Locator.CurrentMutable.RegisterLazySingleton(() => new CompositeDisposable());
        }

        #region Fake Services

        /// <summary>
        /// Since GetService returns the latest registration, calling this after RegisterServices
        /// would replace these seven interfaces with Dummy types; dialogs, supervisor, HTTP and API
        /// keep their registrations.
        /// </summary>
        private void RegisterFakeServices()
        {
            Locator.CurrentMutable.RegisterLazySingleton(() => new DummyCalendarService(), typeof(ICalendarService));
            Locator.CurrentMutable.RegisterLazySingleton(() => new DummyAuthenticationService(), typeof(IAuthenticationService));
            Locator.CurrentMutable.RegisterLazySingleton(() => new DummyTimesheetService(), typeof(ITimesheetService));
            Locator.CurrentMutable.RegisterLazySingleton(() => new DummyProfileService(), typeof(IProfileService));
            Locator.CurrentMutable.RegisterLazySingleton(() => new DummyShiftService(), typeof(IShiftService));
            Locator.CurrentMutable.RegisterLazySingleton(() => new DummyProjectService(), typeof(IProjectService));
            Locator.CurrentMutable.RegisterLazySingleton(() => new DummyOvertimeService(), typeof(IOvertimeService));
        }

        #endregion
    }
}
