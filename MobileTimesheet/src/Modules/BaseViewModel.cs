/*
 * Base view model that wires navigation, back commands and logout handling for every screen. The
 * constructor takes each dependency as an argument or resolves it from the locator. Two disposable
 * containers split lifetimes. Disposable holds per-page subscriptions and is disposed on back
 * navigation, on navigating away and when the page disappears. LogoutDisposable is the shared
 * container registered by AppBootstrapper; it keeps the logout subscription alive across pages.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MobileTimesheet.Modules.Profiles;
using MobileTimesheet.Services.Employee.Authentication;
using MobileTimesheet.Services.EventArgs;
using ReactiveUI;
using Sextant;
using Splat;

namespace MobileTimesheet.Modules
{
    public abstract class BaseViewModel : ReactiveObject, INavigable, IActivatableViewModel
    {
        private readonly IAuthenticationService _authenticationService;

        public abstract string Id { get; }

        [SuppressMessage("ReSharper", "RedundantDelegateCreation")]
        protected BaseViewModel(IParameterViewStackService navigationService = null,
                                IObservable<LogoutEventArgs> logout = null,
                                IAuthenticationService authenticationService = null,
                                CompositeDisposable logoutDisposable = null)
        {
            NavigationService = navigationService ?? Locator.Current.GetService<IParameterViewStackService>();
            Activator = new ViewModelActivator();
            logout = logout ?? Locator.Current.GetService<IObservable<LogoutEventArgs>>();
            _authenticationService = authenticationService ?? Locator.Current.GetService<IAuthenticationService>();
            Disposable = new CompositeDisposable();
            LogoutDisposable = logoutDisposable ?? Locator.Current.GetService<CompositeDisposable>();

            GoBack = ReactiveCommand.CreateFromObservable(() => NavigationService.PopPage());

            // After a successful pop the page's subscriptions are disposed, including this one, so
            // this handler runs at most once per view model.
            GoBack.Do(_ => Disposable.Dispose())
                    .Subscribe()
                    .DisposeWith(Disposable);

            GoBackToRoot = ReactiveCommand.CreateFromObservable(() => NavigationService.PopToRootPage());

            GoBackToRoot.Do(_ => Disposable.Dispose())
                        .Subscribe()
                        .DisposeWith(Disposable);

            // With no logout observable registered, no logout handling is set up; otherwise the
            // handler runs one second after the logout event.
            if (logout != null)
            {
                logout.Delay(TimeSpan.FromSeconds(1))
                      .Subscribe(OnLogout)
                      .DisposeWith(LogoutDisposable);
            }
        }

		#region Properties

		#region Services

		public IParameterViewStackService NavigationService { get; }

		#endregion

		#region Disposables

	    public CompositeDisposable Disposable { get; }

		protected CompositeDisposable LogoutDisposable { get; }

		#endregion

		#region Command

		public ReactiveCommand<Unit, Unit> GoBack { get; }

		public ReactiveCommand<Unit, Unit> GoBackToRoot { get; }

		#endregion

		#endregion

		#region Handlers

		/// <summary>
		/// Disposes this view model's subscriptions when navigation leaves it; a
		/// CompositeDisposable that is already disposed ignores a second Dispose.
		/// </summary>
		public virtual IObservable<Unit> WhenNavigatedFrom(INavigationParameter parameter)
        {
            Disposable?.Dispose();
            return Observable.Return(Unit.Default);
        }
        
        private void OnLogout(LogoutEventArgs args)
        {
            // Every live view model subscribes to the same logout observable. This check keeps the
            // logout and login push from running once per view model while the service reports a
            // logout in progress.
            if (_authenticationService.IsProcessLogout)
            {
                return;
            }

            // Not kept in LogoutDisposable: the LoginViewModel made here disposes it, which would
            // cancel this push before it runs.
            _authenticationService.Logout()
                                  .ObserveOn(RxApp.MainThreadScheduler)
                                  .SelectMany(x => NavigationService.PushPage(new LoginViewModel(), null, true))
                                  .Subscribe();
        }

        public virtual IObservable<Unit> WhenNavigatedTo(INavigationParameter parameter)
        {
            return Observable.Return(Unit.Default);
        }
        
        public virtual IObservable<Unit> WhenNavigatingTo(INavigationParameter parameter)
        {
            return Observable.Return(Unit.Default);
        }

        #endregion

        public ViewModelActivator Activator { get; }
    }
}
