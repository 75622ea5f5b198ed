/*
 * Connects the timesheet list screen to its view model through ReactiveUI bindings. Each time the
 * page is activated, it binds the tab gestures, list, selection, submit button, refresh view and
 * date pickers, disposes those bindings on deactivation, and starts the four status reload
 * commands once. The tab strip is restyled by UpdateTab whenever ActiveTab changes after its first
 * value, and again whenever DraftTimesheets becomes non-null. UpdateTab is where the tab styles,
 * the Confirm button's visibility and the list's row span are set. DatePicker_DateSelected sends
 * date changes to RefreshTimesheets.
 */
using MobileTimesheet.Controls;
using MobileTimesheet.Controls.ViewCells;
using MobileTimesheet.Models;
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Xamarin.Forms;

namespace MobileTimesheet.Modules.Timesheets
{
    public partial class MyTimesheetsPage : BaseContentPage<MyTimesheetsViewModel>
    {
        public MyTimesheetsPage()
        {
            this.InitializeComponent();

            // Everything in this block runs on each activation. Bindings added with
            // DisposeWith(disposable) are released on deactivation, so a later activation does not
            // stack duplicate bindings.
            this.WhenActivated(disposable =>
            {
                // All four tabs share the single ChangeTab command, and the CommandParameter tells
                // it which tab was tapped. These are plain assignments that are simply repeated on
                // each activation.
                DraftTabTapGesture.Command = ViewModel.ChangeTab;
                DraftTabTapGesture.CommandParameter = MyTimesheetTab.Draft;

                ConfirmedTabTapGesture.Command = ViewModel.ChangeTab;
                ConfirmedTabTapGesture.CommandParameter = MyTimesheetTab.Confirmed;

                ApprovedTabTapGesture.Command = ViewModel.ChangeTab;
                ApprovedTabTapGesture.CommandParameter = MyTimesheetTab.Approved;

                CancelledTabTapGesture.Command = ViewModel.ChangeTab;
                CancelledTabTapGesture.CommandParameter = MyTimesheetTab.Cancelled;

                //Timesheet lists

                this.OneWayBind(ViewModel,
                                vm => vm.Timesheets,
                                v => v.TimesheetsCollectionView.ItemsSource)
                    .DisposeWith(disposable);

                //Pick timesheet
                this.Bind(ViewModel,
                          vm => vm.SelectedTimesheet,
                          v => v.TimesheetsCollectionView.SelectedItem)
                    .DisposeWith(disposable);


                //Submit
                this.BindCommand(ViewModel,
                                 vm => vm.SubmitTimesheets,
                                 v => v.ConfirmButton)
                    .DisposeWith(disposable);

                // Skip(1) drops the value WhenAnyValue emits at subscription, so only real tab
                // switches pass through here. Styling for the starting tab comes from the
                // DraftTimesheets subscription below.
                this.WhenAnyValue(x => x.ViewModel.ActiveTab)
                    .Skip(1)
                    .Do(UpdateTab)
                    .Subscribe()
                    .DisposeWith(disposable);

                //View init
                Observable.Return(Unit.Default)
                          .InvokeCommand(ViewModel.ReloadDraftTimesheets);

                // Each reload command gets one invocation per activation from a one-value
                // observable. InvokeCommand only executes when the command's CanExecute is true at
                // that moment, and no order among the four reloads is set here.
                Observable.Return(Unit.Default)
                          .InvokeCommand(ViewModel.ReloadConfirmedTimesheets);

                Observable.Return(Unit.Default)
                          .InvokeCommand(ViewModel.ReloadApprovedTimesheets);

                Observable.Return(Unit.Default)
                          .InvokeCommand(ViewModel.ReloadCancelledTimesheets);


                // Restyles once the draft list is non-null. This keeps the Confirm button's
                // visibility in step with whether drafts exist, which a tab change alone would not
                // refresh.
                this.WhenAnyValue(x => x.ViewModel.DraftTimesheets)
                        .Where(x => x != null)
                        .Do(x =>
                        {
                            // The current tab is passed, so arriving drafts never switch the tab.
                            // They only recompute its styles and the button state.
                            UpdateTab(ViewModel.ActiveTab);
                        })
                        .Subscribe()
                        .DisposeWith(disposable);

                // Handle refresh
                this.BindCommand(ViewModel,
                                 vm => vm.RefreshTimesheets,
                                 v => v.TimesheetsRefreshView)
                    .DisposeWith(disposable);

                // One-way binding, so the refresh spinner follows the view model's IsRefreshing
                // and does not write back to it.
                this.OneWayBind(ViewModel,
                                vm => vm.IsRefreshing,
                                v => v.TimesheetsRefreshView.IsRefreshing)
                    .DisposeWith(disposable);

                // Bind From Date
                this.Bind(ViewModel,
                          vm => vm.FilterDateFrom,
                          v => v.DatePickerFrom.Date)
                    .DisposeWith(disposable);


                // Bind To Date
                this.Bind(ViewModel,
                          vm => vm.FilterDateTo,
                          v => v.DatePickerTo.Date)
                    .DisposeWith(disposable);
            });

        }

        /// <summary>
        /// Applies the active style to the chosen tab's grid and label and the inactive style to
        /// the other three. The style resources are looked up by key in the page's Resources, and
        /// the casts fail if a key is missing.
        /// </summary>
        void UpdateTab(MyTimesheetTab activeTab)
        {
            switch (activeTab)
            {
                case MyTimesheetTab.Draft:
                    DraftGrid.Style = (Style)Resources["ActiveTabContainerStyle"];
                    DraftLabel.Style = (Style)Resources["ActiveTabTextStyle"];
                    ConfirmedGrid.Style = (Style)Resources["InactiveTabContainerStyle"];
                    ConfirmedLabel.Style = (Style)Resources["InactiveTabTextStyle"];
                    ApprovedGrid.Style = (Style)Resources["InactiveTabContainerStyle"];
                    ApprovedLabel.Style = (Style)Resources["InactiveTabTextStyle"];
                    CancelledGrid.Style = (Style)Resources["InactiveTabContainerStyle"];
                    CancelledLabel.Style = (Style)Resources["InactiveTabTextStyle"];
                    // The button shows only on the Draft tab when at least one draft exists. A
                    // null list gives false through ?. and ??, and an empty list gives false
                    // through Any().
                    ConfirmButton.IsVisible = ViewModel.DraftTimesheets?.Any() ?? false;
                    // On the Draft tab the list spans one grid row, leaving room for the Confirm
                    // button. The other tabs hide the button and let the list span 3 rows.
                    TimesheetsCollectionView.SetValue(Grid.RowSpanProperty, 1);
                    break;
                case MyTimesheetTab.Confirmed:
                    DraftGrid.Style = (Style)Resources["InactiveTabContainerStyle"];
                    DraftLabel.Style = (Style)Resources["InactiveTabTextStyle"];
                    ConfirmedGrid.Style = (Style)Resources["ActiveTabContainerStyle"];
                    ConfirmedLabel.Style = (Style)Resources["ActiveTabTextStyle"];
                    ApprovedGrid.Style = (Style)Resources["InactiveTabContainerStyle"];
                    ApprovedLabel.Style = (Style)Resources["InactiveTabTextStyle"];
                    CancelledGrid.Style = (Style)Resources["InactiveTabContainerStyle"];
                    CancelledLabel.Style = (Style)Resources["InactiveTabTextStyle"];
                    ConfirmButton.IsVisible = false;
                    TimesheetsCollectionView.SetValue(Grid.RowSpanProperty, 3);
                    break;
                case MyTimesheetTab.Approved:
                    DraftGrid.Style = (Style)Resources["InactiveTabContainerStyle"];
                    DraftLabel.Style = (Style)Resources["InactiveTabTextStyle"];
                    ConfirmedGrid.Style = (Style)Resources["InactiveTabContainerStyle"];
                    ConfirmedLabel.Style = (Style)Resources["InactiveTabTextStyle"];
                    ApprovedGrid.Style = (Style)Resources["ActiveTabContainerStyle"];
                    ApprovedLabel.Style = (Style)Resources["ActiveTabTextStyle"];
                    CancelledGrid.Style = (Style)Resources["InactiveTabContainerStyle"];
                    CancelledLabel.Style = (Style)Resources["InactiveTabTextStyle"];
                    ConfirmButton.IsVisible = false;
                    TimesheetsCollectionView.SetValue(Grid.RowSpanProperty, 3);
                    break;
                case MyTimesheetTab.Cancelled:
                    DraftGrid.Style = (Style)Resources["InactiveTabContainerStyle"];
                    DraftLabel.Style = (Style)Resources["InactiveTabTextStyle"];
                    ConfirmedGrid.Style = (Style)Resources["InactiveTabContainerStyle"];
                    ConfirmedLabel.Style = (Style)Resources["InactiveTabTextStyle"];
                    ApprovedGrid.Style = (Style)Resources["InactiveTabContainerStyle"];
                    ApprovedLabel.Style = (Style)Resources["InactiveTabTextStyle"];
                    CancelledGrid.Style = (Style)Resources["ActiveTabContainerStyle"];
                    CancelledLabel.Style = (Style)Resources["ActiveTabTextStyle"];
                    ConfirmButton.IsVisible = false;
                    TimesheetsCollectionView.SetValue(Grid.RowSpanProperty, 3);
                    break;
                // An ActiveTab value outside the four handled members leaves all styles, the
                // button and the row span as they were.
                default:
                    break;
            }
        }

        /// <summary>
        /// Date changes start RefreshTimesheets. The picked dates themselves reach the view model
        /// through the two-way FilterDateFrom and FilterDateTo bindings, not through e.
        /// </summary>
        void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            ViewModel.RefreshTimesheets
                .Execute();
        }
    }
}
