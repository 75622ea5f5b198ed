/*
 * Creates the calendar, profile and timesheets view models for the main tabs and keeps them in
 * get-only properties, so each instance lasts as long as this view model.
 */
using System.Reactive;
using Sextant;
using MobileTimesheet.Modules;
using MobileTimesheet.Modules.Calendars;
using MobileTimesheet.Modules.Timesheets;
using MobileTimesheet.Modules.Profiles;

namespace MobileTimesheet.Modules {
    public class MainViewModel : BaseViewModel {
        /// <summary>
        /// The optional navigation service, null when omitted, is passed unchanged to the base and
        /// to all three children, so they share one service.
        /// </summary>
        public MainViewModel(IParameterViewStackService navigationService = null) : base(navigationService) {
            AppBootstrapper.RegisterLogoutObservable();
            this.CalendarViewModel = new CalendarViewModel(navigationService);
            this.ProfileViewModel = new ProfileViewModel(navigationService);
            this.MyTimesheetsViewModel = new MyTimesheetsViewModel(navigationService);
        }

        public override string Id => "Main View Model";

        public CalendarViewModel CalendarViewModel { get; }

        public ProfileViewModel ProfileViewModel { get; }

        public MyTimesheetsViewModel MyTimesheetsViewModel { get; }
    }
}
