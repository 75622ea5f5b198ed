/*
 * Connects a calendar page to its view model. On each activation it loads the profile, binds
 * labels, the calendar, the timesheet list, the buttons and pull-to-refresh to view model
 * properties and commands, and sends calendar month changes to ChangeMonth. Before each such call
 * it clears the selected date and stores the new month and year. An info button opens a legend
 * popup, and leaving the page resets the view model's timesheets.
 */
using MobileTimesheet.Controls;
using MobileTimesheet.Controls.ViewCells;
using ReactiveUI;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileTimesheet.Modules.Calendars
{
    public partial class CalendarPage : BaseContentPage<CalendarViewModel>
    {
        /// <summary>
        /// Created by OpenLegend the first time it runs, then reused for every later opening.
        /// </summary>
        private LegendPopupPage _popupPage;

        public CalendarPage()
        {
            InitializeComponent();

            // Assigned outside WhenActivated, so it is set once and stays in place across
            // activations.
            InfoButton.Command = new Command(async () => await OpenLegend());

            this.WhenActivated(disposable =>
            {
                // Runs LoadProfile once each time the page is activated.
                Observable.Return(Unit.Default).InvokeCommand(ViewModel.LoadProfile);

                this.OneWayBind(ViewModel, vm => vm.Name, v => v.EmployeeNameLabel.Text)
                .DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.EmployeeNumber, v => v.EmployeeNumberLabel.Text)
                .DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.CalendarEvents, v => v.Calendar.DataSource)
                .DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.Timesheets, v => v.TimesheetsCollectionView.ItemsSource)
                .DisposeWith(disposable);
                // Two-way: picking a list item sets SelectedTimesheet, and setting
                // SelectedTimesheet selects the item.
                this.Bind(ViewModel, vm => vm.SelectedTimesheet, v => v.TimesheetsCollectionView.SelectedItem)
                .DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.SelectedDate, v => v.Calendar.SelectedDate)
                .DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.TimesheetDescription, v => v.TimesheetLabel.Text)
                .DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.AddTimesheet, v => v.AddTimesheetButton)
                .DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.SubmitTimesheets, v => v.SubmitTimesheetButton)
                .DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.RefreshTimesheets, v => v.CalendarRefreshView)
                .DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.IsRefreshing, v => v.CalendarRefreshView.IsRefreshing)
                .DisposeWith(disposable);

                // Adds a handler to Calendar.MonthChanged and removes it when this activation's
                // disposable is disposed.
                Observable.FromEventPattern<Syncfusion.SfCalendar.XForms.MonthChangedEventArgs>(
                    x => Calendar.MonthChanged += x,
                    x => Calendar.MonthChanged -= x)
                    .Select(x => x.EventArgs.CurrentValue)
                    .Do(x =>
                    {
                        // Each month change clears the selected day and stores the month and year
                        // first; ChangeMonth then receives the calendar's CurrentValue date.
                        ViewModel.SelectedDate = null;
                        ViewModel.SelectedMonth = x.Month;
                        ViewModel.SelectedYear = x.Year;
                    })
                    .InvokeCommand(ViewModel.ChangeMonth)
                    .DisposeWith(disposable);

                // On activation, the first ChangeMonth uses the kept SelectedDate if there is one,
                // or the calendar's DisplayDate if not.
                if (ViewModel.SelectedDate.HasValue)
                {
                    Observable.Return(ViewModel.SelectedDate)
                        .InvokeCommand(ViewModel.ChangeMonth)
                        .DisposeWith(disposable);
                }
                else
                {
                    Observable.Return(Calendar.DisplayDate)
                        .InvokeCommand(ViewModel.ChangeMonth)
                        .DisposeWith(disposable);
                }
            });
        }

        private async Task OpenLegend()
        {
            _popupPage = _popupPage ?? new LegendPopupPage();
            await Navigation.PushPopupAsync(_popupPage);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The null-conditional call skips the reset when no view model is set.
            ViewModel?.ResetTimesheets();
        }
    }
}
