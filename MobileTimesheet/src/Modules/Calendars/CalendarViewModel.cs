/*
 * Drives the home calendar. ChangeMonth fetches a month's timesheets and turns each one into a
 * coloured all-day event. Choosing a SelectedDate, and every month load while a date is chosen,
 * fetches that day's timesheets into Timesheets as TimesheetViewModel rows. LoadProfile fills the
 * employee name and number, and RefreshTimesheets asks the service to refresh and then reloads the
 * month through ChangeMonth. Every command routes its failures to Interactions.LoadingError, and
 * results are applied on RxApp's main thread scheduler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using MobileTimesheet.Controls.ViewCells;
using MobileTimesheet.Models;
using MobileTimesheet.Modules.Timesheets;
using MobileTimesheet.Services.Employee.Profile;
using MobileTimesheet.Services.Timesheet;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Sextant;
using Splat;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;

namespace MobileTimesheet.Modules.Calendars
{
    /// <summary>
    /// The home tab: the month's timesheets on the calendar and the chosen day's timesheets below
    /// it.
    /// </summary>
    public class CalendarViewModel : BaseViewModel
    {
        private readonly ITimesheetService _timesheetService;

        public override string Id => "Calendar";

        [Reactive] public string Name { get; private set; }

        [Reactive] public string EmployeeNumber { get; private set; }

        [Reactive] public string TimesheetDescription { get; private set; }

        [Reactive] public CalendarEventCollection CalendarEvents { get; private set; }

        [Reactive] public IList<TimesheetViewModel> Timesheets { get; private set; }

        [Reactive] public TimesheetViewModel SelectedTimesheet { get; set; }

        [Reactive] public DateTime? SelectedDate { get; set; }

        [Reactive] public int SelectedMonth { get; set; }

        [Reactive] public int SelectedYear { get; set; }

        [Reactive] public bool IsRefreshing { get; private set; }

        public ReactiveCommand<Unit, User> LoadProfile { get; }

        public ReactiveCommand<DateTime?, IEnumerable<Models.Timesheet>> ChangeMonth { get; }

        public ReactiveCommand<Unit, Unit> AddTimesheet { get; }

        public ReactiveCommand<Unit, Unit> SubmitTimesheets { get; }

        public ReactiveCommand<Unit, IEnumerable<Models.Timesheet>> RefreshTimesheets { get; }

        /// <summary>
        /// Each service left null is taken from Splat's Locator; passing one in replaces that
        /// lookup.
        /// </summary>
        public CalendarViewModel(IParameterViewStackService navigationService = null,
                                 ITimesheetService timesheetService = null,
                                 IProfileService profileService = null)
            : base(navigationService)
        {
            _timesheetService = timesheetService ?? Locator.Current.GetService<ITimesheetService>();
            profileService = profileService ?? Locator.Current.GetService<IProfileService>();
            // The view model starts on the current month, which is what ChangeMonth loads when
            // given a null date.
            SelectedMonth = DateTime.Today.Month;
            SelectedYear = DateTime.Today.Year;
            CalendarEvents = new CalendarEventCollection();
            Timesheets = new List<TimesheetViewModel>();

            LoadProfile = ReactiveCommand.CreateFromObservable(() => profileService.GetProfile());
            // Subscribing to ThrownExceptions shows failures through Interactions.LoadingError and
            // keeps them away from ReactiveUI's default exception handler. The other commands do
            // the same.
            LoadProfile.ThrownExceptions.SelectMany(ex => Interactions.LoadingError.Handle(ex)).Subscribe();
            LoadProfile.ObserveOn(RxApp.MainThreadScheduler).Subscribe(user =>
            {
                Name = user.Name;
                EmployeeNumber = user.EmployeeNumber;
            });

            // A date picks its own month; without one the month last shown is loaded.
            ChangeMonth = ReactiveCommand.CreateFromObservable((DateTime? date) =>
                _timesheetService.GetMyTimesheetsInAMonth(date ?? new DateTime(SelectedYear, SelectedMonth, 1)));
            ChangeMonth.ThrownExceptions.SelectMany(ex => Interactions.LoadingError.Handle(ex)).Subscribe();
            ChangeMonth.ObserveOn(RxApp.MainThreadScheduler).Subscribe(timesheets =>
            {
                // A new collection is built and assigned whole, so the calendar sees a single
                // property change. A null result clears all events.
                var events = new CalendarEventCollection();
                foreach (var timesheet in timesheets ?? Enumerable.Empty<Models.Timesheet>())
                {
                    // Each timesheet becomes an all-day event running from midnight of its date to
                    // midnight of the next day.
                    events.Add(new CalendarInlineEvent
                    {
                        StartTime = timesheet.TimesheetDate.Date,
                        EndTime = timesheet.TimesheetDate.Date.AddDays(1),
                        IsAllDay = true,
                        Subject = timesheet.ProjectName ?? timesheet.ProjectCode,
                        Color = Color.FromHex(timesheet.TimesheetColor)
                    });
                }

                CalendarEvents = events;
            });

            // Choosing a day lists its timesheets, and so does each month load while a day is
            // chosen (the page empties the list when it leaves view).
            this.WhenAnyValue(x => x.SelectedDate)
                .Merge(ChangeMonth.Select(_ => SelectedDate))
                .Where(date => date.HasValue)
                .SelectMany(date => _timesheetService.GetMyTimesheets(date.Value.Date)
                    .Catch((Exception ex) => Interactions.LoadingError.Handle(ex).Select(_ => (IEnumerable<Models.Timesheet>)null))
                    .Select(timesheets => (date.Value, timesheets)))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(day =>
                {
                    // Reached only for a non-null SelectedDate, because WhenAnyValue's first null
                    // value is filtered out. The "dd MMM yyyy" format with the invariant culture
                    // gives English month abbreviations whatever the device language.
                    TimesheetDescription = "Timesheets on " + day.Value.ToString("dd MMM yyyy", CultureInfo.InvariantCulture);
                    // A failed lookup for the day is caught inside the SelectMany, shown through
                    // LoadingError and mapped to null, which empties the list here. Catching it
                    // inside keeps the outer subscription alive for later dates.
                    Timesheets = (day.timesheets ?? Enumerable.Empty<Models.Timesheet>()).Select(v => new TimesheetViewModel(v)).ToList();
                });

            // A chosen timesheet opens as it does from My Timesheets; the selection is then cleared
            // so the same row can be chosen again.
            this.WhenAnyValue(x => x.SelectedTimesheet)
                .Where(x => x != null)
                .SelectMany(x => MyTimesheetsViewModel.OpenTimesheet(NavigationService, x))
                .Do(x => SelectedTimesheet = null)
                .Subscribe();

            // The new timesheet is dated to the chosen day, or to today when no day is chosen.
            AddTimesheet = ReactiveCommand.CreateFromObservable(() =>
                NavigationService.PushPage(new AddTimesheetViewModel(SelectedDate ?? DateTime.Today)));
            AddTimesheet.ThrownExceptions.SelectMany(ex => Interactions.LoadingError.Handle(ex)).Subscribe();

            SubmitTimesheets = ReactiveCommand.CreateFromObservable(() => NavigationService.PushPage(new SubmitTimesheetsViewModel()));
            SubmitTimesheets.ThrownExceptions.SelectMany(ex => Interactions.LoadingError.Handle(ex)).Subscribe();

            RefreshTimesheets = ReactiveCommand.CreateFromObservable(() =>
            {
                // IsRefreshing is raised as the command starts, before the service call is made.
                IsRefreshing = true;
                return _timesheetService.RefreshTimesheets();
            });
            // On failure, the spinner is lowered only after the LoadingError interaction has been
            // handled.
            RefreshTimesheets.ThrownExceptions
                .SelectMany(ex => Interactions.LoadingError.Handle(ex))
                .Subscribe(x => IsRefreshing = false);
            RefreshTimesheets.ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                IsRefreshing = false;
                // The refresh result itself is not used. Instead, ChangeMonth runs once with
                // SelectedDate: with no chosen day it reloads the last shown month, and its
                // completion also reloads the chosen day's list.
                Observable.Return(SelectedDate).InvokeCommand(ChangeMonth);
            });
        }

        /// <summary>
        /// Empties the day's list.
        /// </summary>
        public void ResetTimesheets()
        {
            // A new list replaces the old one so that the Reactive property raises a change and
            // the bound view clears.
            Timesheets = new List<TimesheetViewModel>();
        }
    }
}
