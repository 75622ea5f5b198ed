/*
 * Drives the login screen. At construction it reads secure storage to decide whether the tenant
 * field and offline login are shown, and it clears that storage when the app is on its first
 * launch and the first-login flag is not set. The Login command either checks the credentials
 * offline or resolves the API URL from the tenant and logs in online. Each successful result is
 * saved with a credential hash, then loading ends and the main page is pushed on the main thread.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AutoMapper;
using AutoMapper.Configuration;
using MobileTimesheet.Commons;
using MobileTimesheet.Models.Responses;
using MobileTimesheet.Modules;
using MobileTimesheet.Services;
using MobileTimesheet.Services.Employee.Authentication;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Sextant;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileTimesheet.Modules.Profiles
{
    public class LoginViewModel : BaseViewModel
    {
        private readonly IAuthenticationService _authenticationService;

        [Reactive]
        public string TenantID { get; set; }
        [Reactive]
        public string EmployeeNumber { get; set; }
        [Reactive]
        public string Password { get; set; }
        [Reactive]
        public bool ShowTenantID { get; set; }
        [Reactive]
        public bool IsOfflineLogin { get; set; }
        [Reactive]
        public bool IsOfflineLoginEnabled { get; set; }
        public override string Id { get => "Login Page"; }
        public ReactiveCommand<Unit, LoginResponse> Login { get; }
        [Reactive]
        public string VersionNumber { get; private set; }

        public LoginViewModel(
            IParameterViewStackService navigationService = null,
            IAuthenticationService authenticationService = null) : base(navigationService)

        {
            VersionTracking.Track();

            // Blocks on the secure-storage read so the decision can be made inside the
            // constructor. A missing key reads as null, so IsFirstCheck is false.
            var IsFirstCheck = SecureStorage.GetAsync(FirstLoginKey).ConfigureAwait(true).GetAwaiter().GetResult() == "1";

            if (VersionTracking.IsFirstLaunchEver && IsFirstCheck == false)
            {
                //User just installed the application - clear everything in secure storage
                SecureStorage.RemoveAll();
            }

            // Disposes the logout subscription and the CompositeDisposable registered with Splat,
            // then removes the logout observable, before a new login is set up.
            LogoutDisposable?.Dispose();
            Locator.Current.GetService<CompositeDisposable>()?.Dispose();
            AppBootstrapper.RemoveLogoutObservable();
            _authenticationService = authenticationService ?? Locator.Current.GetService<IAuthenticationService>();
            // A whitespace-only employee number disables the command, but the password only has to
            // be non-empty, so "   " counts as a password.
            var canLogin = this.WhenAnyValue(
                x => x.EmployeeNumber,
                x => x.Password,
                (employeeNumber, password) =>
                     !string.IsNullOrWhiteSpace(employeeNumber) &&
                     !string.IsNullOrEmpty(password));
            var urlStorage = SecureStorage.GetAsync(UriKey).ConfigureAwait(true).GetAwaiter().GetResult();
            // With no URI stored (null or empty), the tenant field is shown and offline login is
            // turned off. With one stored, the reverse holds.
            ShowTenantID = string.IsNullOrEmpty(urlStorage);
            IsOfflineLoginEnabled = !ShowTenantID;

            Login = ReactiveCommand.CreateFromTask(async () =>
            {
                // Loading starts before either branch. It ends in the success pipeline below, or
                // the error interaction reports a failure.
                Interactions.LoadingStarted.Handle(Unit.Default).Subscribe();

                if (IsOfflineLogin)
                {
                    return await _authenticationService.ProceedOfflineLoginAsync(EmployeeNumber, Password);
                }
                else
                {
                    await SetBaseUrl();

                    if (!string.IsNullOrEmpty(Constants.BaseEndpoint))
                        ShowTenantID = false;

                    return await _authenticationService.Login(EmployeeNumber, Password);
                }

            }, canLogin
            );

            // Exceptions from the command are not delivered on the Login observable itself, so
            // this separate subscription shows them.
            Login.ThrownExceptions
                .SelectMany(ex => Interactions.LoadingError.Handle(ex))
                .Subscribe()
                .DisposeWith(Disposable);
            // Saves the login result together with a hash of the credentials as they are when the
            // result arrives. It then ends loading and navigates on the main thread. A failure is
            // shown like a login error, and the next login is saved and navigates again.
            Login
                .SelectMany(x =>
                {
                    return _authenticationService
                        .SaveLoginResponse(x,
                        PasswordHelper.HashPassword(EmployeeNumber, Password));
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .SelectMany(x => Interactions.LoadingFinished.Handle(Unit.Default))
                .SelectMany(x =>
                    NavigationService.PushPage(new MainViewModel(), null, true))
                .Do(_ => { }, ex => Interactions.LoadingError.Handle(ex).Subscribe())
                .Retry()
                .Subscribe();
            // iOS shows the build and Android the version, so build "42" becomes "v42". On other
            // platforms VersionNumber stays null.
            if (Device.RuntimePlatform == Device.iOS)
            {
                VersionNumber = "v" + VersionTracking.CurrentBuild;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                VersionNumber = "v" + VersionTracking.CurrentVersion;
            }
        }

        /// <summary>
        /// Secure-storage key for the API URI; whether it holds a value decides tenant-field
        /// visibility.
        /// </summary>
        private const string UriKey = "URI_KEY";

        /// <summary>
        /// Only a stored value of "1" counts as the flag being set.
        /// </summary>
        private const string FirstLoginKey = "FIRST_LOGIN_KEY";

        /// <summary>
        /// Passes the current TenantID to the authentication service and returns the URL it
        /// resolves.
        /// </summary>
        public async Task<string> SetBaseUrl()
        {
            return await _authenticationService.GetApiUrl(TenantID);
        }
    }
}
