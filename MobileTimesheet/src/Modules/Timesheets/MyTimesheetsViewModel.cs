/*
 * Backs a screen that lists the user's timesheets under four status tabs. Each tab has its own
 * reload command that fetches from the timesheet service, and the results reach UpdateTimesheets
 * on the main thread. UpdateTimesheets filters them by date, wraps them, stores them per tab and
 * copies the active tab's list into Timesheets. ChangeTab only swaps Timesheets to a list that is
 * already stored and fetches nothing. RefreshTimesheets asks the service to refresh, then runs all
 * four reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using MobileTimesheet.Controls.ViewCells;
using MobileTimesheet.Models;
using MobileTimesheet.Models.Enums;
using MobileTimesheet.Services.Timesheet;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Sextant;
using Splat;

namespace MobileTimesheet.Modules.Timesheets
{
	public class MyTimesheetsViewModel : BaseViewModel
	{
		readonly ITimesheetService _timesheetService;

		public override string Id { get { return "My Timesheets"; } }

		[Reactive]
		public MyTimesheetTab ActiveTab { get; private set; }

		public ReactiveCommand<MyTimesheetTab, Unit> ChangeTab { get; }

		[Reactive]
		public IList<TimesheetViewModel> Timesheets { get; private set; }

		[Reactive]
		public TimesheetViewModel SelectedTimesheet { get; set; }

		[Reactive]
		public List<TimesheetViewModel> DraftTimesheets { get; private set; }

		public ReactiveCommand<Unit, IEnumerable<Models.Timesheet>> ReloadDraftTimesheets { get; }

		[Reactive]
		public List<TimesheetViewModel> ConfirmedTimesheets { get; private set; }

		public ReactiveCommand<Unit, IEnumerable<Models.Timesheet>> ReloadConfirmedTimesheets { get; }

		[Reactive]
		public List<TimesheetViewModel> ApprovedTimesheets { get; private set; }

		public ReactiveCommand<Unit, IEnumerable<Models.Timesheet>> ReloadApprovedTimesheets { get; }

		[Reactive]
		public List<TimesheetViewModel> CancelledTimesheets { get; private set; }

		public ReactiveCommand<Unit, IEnumerable<Models.Timesheet>> ReloadCancelledTimesheets { get; }

		public ReactiveCommand<Unit, IEnumerable<Models.Timesheet>> RefreshTimesheets { get; }

		public ReactiveCommand<Unit, Unit> SubmitTimesheets { get; }

		[Reactive]
		public bool IsRefreshing { get; private set; }

		public DateTime FilterDateFrom { get; set; }

		public DateTime FilterDateTo { get; set; }

		public MyTimesheetsViewModel(IParameterViewStackService navigationService = null,
									 ITimesheetService timesheetService = null)
			: base(navigationService)
		{
			ActiveTab = MyTimesheetTab.Draft;
			_timesheetService = timesheetService ?? Locator.Current.GetService<ITimesheetService>();
			// The lower bound is the first day of the previous month. For example, on 15 March it
			// is 1 February, and on 10 January AddMonths(-1) moves back to December of the prior
			// year, giving 1 December.
			FilterDateFrom = new DateTime(DateTime.Today.AddMonths(-1).Year, DateTime.Today.AddMonths(-1).Month, 1);
			FilterDateTo = DateTime.Today;

			// Timesheets starts as an empty list, but the four per-tab lists stay null until their
			// reload completes. Switching to a tab that has not loaded yet therefore sets
			// Timesheets to null.
			Timesheets = new List<TimesheetViewModel>();

			ChangeTab = ReactiveCommand.Create<MyTimesheetTab>(tab => UpdateTab(tab));

			// Picking an item opens its page and then resets SelectedTimesheet to null, so the
			// same item can be picked again. The Where filter stops that reset from opening
			// anything. The reset runs only after the navigation observable emits.
			this.WhenAnyValue(x => x.SelectedTimesheet)
			    .Where(x => x != null)
				.SelectMany(x => OpenTimesheet(NavigationService, x))
				.Do(x => SelectedTimesheet = null)
				.Subscribe();

			ReloadDraftTimesheets = ReactiveCommand.CreateFromObservable(() => _timesheetService.GetMyDraftTimesheets());
			// Only the draft reload logs its failures before passing them to the LoadingError
			// interaction; the other three only raise the interaction.
			ReloadDraftTimesheets.ThrownExceptions
				.Do(ex => this.Log().Error(ex, "MyTimesheetsViewModel/ReloadDraftTimesheets"))
											 .SelectMany(ex => Interactions.LoadingError.Handle(ex))
											 .Subscribe();

			// Results are moved to the main thread because UpdateTimesheets sets properties the
			// view is bound to.
			ReloadDraftTimesheets.ObserveOn(RxApp.MainThreadScheduler)
				                 .Do(timesheets => UpdateTimesheets(timesheets, MyTimesheetTab.Draft))
			                     .Subscribe();

			ReloadConfirmedTimesheets = ReactiveCommand.CreateFromObservable(() => _timesheetService.GetMySubmittedTimesheets());
			ReloadConfirmedTimesheets.ThrownExceptions
					             .SelectMany(ex => Interactions.LoadingError.Handle(ex))
			                     .Subscribe();

			ReloadConfirmedTimesheets.ObserveOn(RxApp.MainThreadScheduler)
									 .Do(timesheets => UpdateTimesheets(timesheets, MyTimesheetTab.Confirmed))
									 .Subscribe();

			ReloadApprovedTimesheets = ReactiveCommand.CreateFromObservable(() => _timesheetService.GetMyApprovedTimesheets());
			ReloadApprovedTimesheets.ThrownExceptions
									 .SelectMany(ex => Interactions.LoadingError.Handle(ex))
									 .Subscribe();

			ReloadApprovedTimesheets.ObserveOn(RxApp.MainThreadScheduler)
									 .Do(timesheets => UpdateTimesheets(timesheets, MyTimesheetTab.Approved))
									 .Subscribe();

			ReloadCancelledTimesheets = ReactiveCommand.CreateFromObservable(() => _timesheetService.GetMyCancelledTimesheets());
			ReloadCancelledTimesheets.ThrownExceptions
									 .SelectMany(ex => Interactions.LoadingError.Handle(ex))
									 .Subscribe();

			ReloadCancelledTimesheets.ObserveOn(RxApp.MainThreadScheduler)
									 .Do(timesheets => UpdateTimesheets(timesheets, MyTimesheetTab.Cancelled))
									 .Subscribe();

			// Opens the submit page with a new view model each time the command runs.
			SubmitTimesheets = ReactiveCommand.CreateFromObservable(() => { return NavigationService.PushPage(new SubmitTimesheetsViewModel());});

			// IsRefreshing is set when the command starts. It is cleared in the throttled
			// subscriber below, in the error handler, or by any UpdateTimesheets call.
			RefreshTimesheets = ReactiveCommand.CreateFromObservable(() => { IsRefreshing = true; return _timesheetService.RefreshTimesheets(); });
			// Reloading waits until refresh results have stopped arriving for one second. Then all
			// four tabs are fetched again, not only the active one, on the main thread.
			RefreshTimesheets.Throttle(TimeSpan.FromSeconds(1), RxApp.MainThreadScheduler)
						            .Subscribe(x =>
						            {
							            IsRefreshing = false;
							            Observable.Return(Unit.Default).InvokeCommand(ReloadDraftTimesheets);
							            Observable.Return(Unit.Default).InvokeCommand(ReloadConfirmedTimesheets);
							            Observable.Return(Unit.Default).InvokeCommand(ReloadApprovedTimesheets);
							            Observable.Return(Unit.Default).InvokeCommand(ReloadCancelledTimesheets);
						            });

			// When the refresh fails, IsRefreshing is cleared once the LoadingError interaction
			// has been handled.
			RefreshTimesheets.ThrownExceptions
			                 .SelectMany(ex => Interactions.LoadingError.Handle(ex))
			                 .Subscribe(x => IsRefreshing = false);
		}

		private void UpdateTimesheets(IEnumerable<Models.Timesheet> timesheets, MyTimesheetTab timesheetTab)
		{
			// Both date bounds are inclusive. The filtered items are turned into new
			// TimesheetViewModel instances on every reload, so earlier wrappers are not reused.
			var viewModels = timesheets.Where(a => a.TimesheetDate >= FilterDateFrom && a.TimesheetDate <= FilterDateTo)
			                           .ToList()
									   .Select(v => new TimesheetViewModel(v))
									   .ToList();
			
			switch (timesheetTab)
			{
				case MyTimesheetTab.Cancelled:
					CancelledTimesheets = viewModels;
					break;
				case MyTimesheetTab.Approved:
					ApprovedTimesheets = viewModels;
					break;
				case MyTimesheetTab.Confirmed:
					ConfirmedTimesheets = viewModels;
					break;
				case MyTimesheetTab.Draft:
					DraftTimesheets = viewModels;
					break;
			}

			// Only the tab currently on screen is copied into Timesheets. The other tabs' lists
			// wait until UpdateTab selects them.
			if (ActiveTab == timesheetTab)
			{
				Timesheets = viewModels;
			}

			// Each tab's update clears the refresh flag, so the first of the four reloads to
			// finish already hides the indicator.
			IsRefreshing = false;
		}

		/// <summary>
		/// Draft and Declined timesheets open the add page, seeded with the current time and the
		/// existing timesheet. Every other status opens the detail page. The returned observable is
		/// what the selection pipeline waits on before clearing SelectedTimesheet.
		/// </summary>
		internal static IObservable<Unit> OpenTimesheet(IParameterViewStackService navigationService, TimesheetViewModel timesheet)
		{
			switch (timesheet.Timesheet.Status)
			{
				case TimesheetStatus.Draft:
				case TimesheetStatus.Declined:
					return navigationService.PushPage(new AddTimesheetViewModel(DateTime.Now, timesheet.Timesheet));

				default:
					return navigationService.PushPage(new DetailTimesheetViewModel(timesheet.Timesheet));
			}
		}

		private void UpdateTab(MyTimesheetTab tab)
		{
			// Choosing the tab that is already active does nothing, so Timesheets is not
			// reassigned.
			if (tab == ActiveTab)
			{
				return;
			}
			
			ActiveTab = tab;

			// This switch reads only the stored per-tab lists and starts no reload.
			switch (ActiveTab)
			{
				case MyTimesheetTab.Draft:
					Timesheets = DraftTimesheets;
					break;
				case MyTimesheetTab.Confirmed:
					Timesheets = ConfirmedTimesheets;
					break;
				case MyTimesheetTab.Approved:
					Timesheets = ApprovedTimesheets;
					break;
				case MyTimesheetTab.Cancelled:
					Timesheets = CancelledTimesheets;
					break;
			}
		}
	}
}
