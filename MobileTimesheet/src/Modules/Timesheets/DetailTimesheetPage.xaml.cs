/*
 * Code-behind for a read-only timesheet detail page. Each time the page activates, it copies the
 * view model's values into labels once, binds the page's enabled state to the busy flag, and wires
 * the previous, next, cancel and copy buttons to view model commands. The interaction handler and
 * every binding go into the activation's disposable, so they are undone on deactivation. Any
 * exception during this setup is logged rather than rethrown.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MobileTimesheet.Modules.Timesheets;
using ReactiveUI;
using ReactiveUI.XamForms;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileTimesheet.Modules.Timesheets
{
    public partial class DetailTimesheetPage : BaseContentPage<DetailTimesheetViewModel>
    {
        public DetailTimesheetPage()
        {
            InitializeComponent();
            // Registers WhenActivated to run on each activation, so labels and bindings are
            // rebuilt whenever the page comes back into view.
            ViewForMixins.WhenActivated(this, WhenActivated);
        }

        /// <summary>
        /// Converter for the busy binding: IsBusy true gives IsEnabled false, so the whole page is
        /// disabled while work runs.
        /// </summary>
        private bool ReverseBool(bool arg)
        {
            return !arg;
        }

        /// <summary>
        /// The labels are assigned once per activation, as on the copy page.
        /// </summary>
        private void FillData(DetailTimesheetViewModel viewModel)
        {
            StatusLabel.Text = viewModel.Status;
            RemarksLabel.Text = viewModel.CancelRemarks;
            // Both null and "" hide the remarks grid, so a blank cancellation note takes no space.
            RemarksGrid.IsVisible = !string.IsNullOrEmpty(viewModel.CancelRemarks);
            ApproverCommentsLabel.Text = viewModel.ApproverComments;
            ApproverCommentsGrid.IsVisible = !string.IsNullOrEmpty(viewModel.ApproverComments);
            DateLabel.Text = viewModel.Date;
            ProjectLabel.Text = viewModel.Project;
            LocationLabel.Text = viewModel.Location;
            ActivityLabel.Text = viewModel.Activity;
            ShiftLabel.Text = viewModel.Shift;
            Approver1Label.Text = viewModel.Approver1;
            Approver2Label.Text = viewModel.Approver2;
            TrainingRootLayout.IsVisible = viewModel.IsTrainingMeetingVisible;
            TrainingDescriptionLabel.Text = viewModel.TrainingMeetingDescription;
            // Example: From "08:00", To "02:00" with IsWorkedHoursNextDay true gives "08:00 -
            // 02:00 (+1 day)".
            WorkedHoursLabel.Text = $"{viewModel.WorkedHoursFrom} - {viewModel.WorkedHoursTo}" + (viewModel.IsWorkedHoursNextDay ? " (+1 day)" : "");
            OvertimeGrid.IsVisible = viewModel.IsOvertime;
            BindableLayout.SetItemTemplate(OverTimesLayout, CreateOvertimeItemTemplate());
            BindableLayout.SetItemsSource(OverTimesLayout, viewModel.OverTimes);
            TotalOvertimeHoursLabel.Text = viewModel.TotalOvertimeHours;
            TotalApprovedOvertimeHoursLabel.Text = viewModel.TotalApprovedOvertimeHours;
            // A day whose cancellation is already requested can't be cancelled again.
            CancelButton.IsVisible = !viewModel.IsAlreadyRequestToCancel;
        }

        void WhenActivated(CompositeDisposable disposable)
        {
            try
            {
                TitleView.BackCommand = ViewModel?.GoBackToRoot;

                RemarksGrid.IsVisible = false;
                ApproverCommentsGrid.IsVisible = false;
                // FillData dereferences the view model without a null check; if it is null, the
                // catch below logs the exception and none of the bindings after this line are
                // made.
                FillData(ViewModel);

                // Registers a handler that does nothing with the interaction; its registration is
                // removed when the page deactivates.
                ViewModel?.TimesheetInteraction.RegisterHandler(_ => {})
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.IsBusy, v => v.IsEnabled, ReverseBool)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, vm => vm.GoToPrevDetail, v => v.PrevButton)
                    .DisposeWith(disposable);
                
                this.BindCommand(ViewModel, vm => vm.GoToNextDetail, v => v.NextButton)
                    .DisposeWith(disposable);
                
                
                this.BindCommand(ViewModel, vm => vm.Cancel, v => v.CancelButton)
                    .DisposeWith(disposable);
                
                this.BindCommand(ViewModel, vm => vm.CopyTimesheet, v => v.CopyButton)
                    .DisposeWith(disposable);
                
            }
            catch (Exception e)
            {
                // Activation errors are logged with the page and method name and are not rethrown,
                // so the page stays open.
                ViewModel.Log().Error(e, nameof(DetailTimesheetPage) + "/WhenActivated");
            }
        }
    }
}
