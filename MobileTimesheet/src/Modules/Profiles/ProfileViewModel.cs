/*
 * Backs a profile screen. It loads the user's profile into four label/value rows, asks for
 * confirmation before logging out, and refreshes timesheets while tracking a refreshing flag. Each
 * service comes from a constructor argument or, if that is null, from the Splat locator. Each
 * command's errors are logged and passed to the LoadingError interaction. Its results are handled
 * by subscriptions set up in the constructor, so no work starts until a command is executed.
 * VersionNumber is set once, based on the runtime platform.
 */
using Acr.UserDialogs;
using MobileTimesheet.Controls.ViewCells;
using MobileTimesheet.Services.Employee.Authentication;
using MobileTimesheet.Services.Employee.Profile;
using MobileTimesheet.Services.Timesheet;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Sextant;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using MobileTimesheet.Controls.ViewCells;
using MobileTimesheet.Models;
using MobileTimesheet.Services.Employee.Authentication;
using MobileTimesheet.Services.Employee.Profile;
using MobileTimesheet.Services.Timesheet;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Sextant;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using DynamicData;
using MobileTimesheet.Models;

namespace MobileTimesheet.Modules.Profiles
{
    public class ProfileViewModel : BaseViewModel
    {
        public override string Id => "Profile";

        public ReactiveCommand<Unit, bool> Logout { get; }
        public ReactiveCommand<Unit, Unit> DownloadSetup { get; }

        public ReactiveCommand<Unit, User> LoadProfile { get; }

        [Reactive] public ObservableCollection<ProfileMenuViewModel> Menus { get; private set; }
        private readonly IUserDialogs _userDialogs;

        [Reactive] public bool IsRefreshing { get; private set; }

        [Reactive] public string VersionNumber { get; private set; }

        public ProfileViewModel(IParameterViewStackService navigationService = null, IProfileService profileService = null, IAuthenticationService authenticationService = null, ITimesheetService timesheetService = null, IUserDialogs userDialogs = null)
            : base(navigationService)
        {
            Menus = new ObservableCollection<ProfileMenuViewModel>();

            profileService = profileService ?? Locator.Current.GetService<IProfileService>();
            authenticationService = authenticationService ?? Locator.Current.GetService<IAuthenticationService>();
            timesheetService = timesheetService ?? Locator.Current.GetService<ITimesheetService>();
            _userDialogs = userDialogs ?? Locator.Current.GetService<IUserDialogs>();

            LoadProfile = ReactiveCommand.CreateFromObservable(() => {
                return profileService.GetProfile();
            });

            // Errors from GetProfile are logged with a tag and routed to LoadingError. Menus keeps
            // its previous rows when a load fails.
            LoadProfile
                .ThrownExceptions
                .Do(ex => this.Log().Error(ex, "ProfileViewModel/LoadProfile"))
                .SelectMany(ex => Interactions.LoadingError.Handle(ex))
                .Subscribe();
                
            // Each successful load replaces the rows. Clearing first stops a repeated load from
            // appending a second set of four rows.
            LoadProfile
                 .Do(user =>
                 {
                     Menus.Clear();

                     var items = PopulateMenus(user);

                     Menus.AddRange(items);
                 })
                 .Subscribe();

            Logout = ReactiveCommand
                .CreateFromObservable(() =>
                {
                    return _userDialogs
                    .ConfirmAsync("Are you sure want to log out?")
                    .ToObservable()
                    .SelectMany(x =>
                    {
                        // The authentication service's Logout is called only on confirmation. The
                        // bool is passed on either way so the subscriber below can decide whether
                        // to navigate.
                        if (x)
                        {
                            authenticationService.Logout();
                        }

                        return Observable.Return(x);
                    });
                });

            Logout
                .ThrownExceptions
                .Do(ex => this.Log().Error(ex, "ProfileViewModel/Logout"))
                .SelectMany(ex => Interactions.LoadingError.Handle(ex))
                .Subscribe();

            // A true result pushes a new LoginViewModel. A false result maps to Unit, so a
            // cancelled logout leaves the current page in place.
            Logout.SelectMany(x => x ? NavigationService.PushPage(new LoginViewModel(), null, true, false) : Observable.Return(Unit.Default)).Subscribe();

            DownloadSetup = ReactiveCommand
                .CreateFromObservable(() =>
                {
                    // Set before the LoadingStarted interaction runs. It is reset to false either
                    // by the success subscription after LoadingFinished is handled or by the error
                    // subscription after LoadingError is handled.
                    IsRefreshing = true;

                    return Interactions.LoadingStarted.Handle(Unit.Default)
                        .SelectMany(x => timesheetService.RefreshTimesheets())
                        .Select(x => Unit.Default);
                });

            // The flag is cleared only once the LoadingError handler responds, so it stays true
            // while the error is being handled.
            DownloadSetup
                .ThrownExceptions
                .Do(ex => this.Log().Error(ex, "ProfileViewModel/DownloadSetup"))
                .SelectMany(ex => Interactions.LoadingError.Handle(ex))
                .Subscribe(x =>
                {
                    IsRefreshing = false;
                });

            DownloadSetup.SelectMany(x => Interactions.LoadingFinished.Handle(Unit.Default)).Subscribe(x =>
            {
                IsRefreshing = false;
            });

            // iOS shows the build and Android shows the version, each prefixed with "v". On any
            // other platform VersionNumber stays null.
            if (Device.RuntimePlatform == Device.iOS)
            {
                VersionNumber = $"v{VersionTracking.CurrentBuild}";
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                VersionNumber = $"v{VersionTracking.CurrentVersion}";
            }
        }

        /// <summary>
        /// Builds the rows in a fixed order: Name, Employee No, Position, Department. Each label is
        /// paired with the matching User property. A null user would throw here, inside the
        /// LoadProfile subscriber.
        /// </summary>
        private IEnumerable<ProfileMenuViewModel> PopulateMenus(User user)
        {
            var menus = new List<ProfileMenuViewModel>()
            {
                new ProfileMenuViewModel("Name",user.Name),
                new ProfileMenuViewModel("Employee No",user.EmployeeNumber),
                new ProfileMenuViewModel("Position",user.Position),
                new ProfileMenuViewModel("Department",user.Department)
            };

            return menus;
        }

    }
}
