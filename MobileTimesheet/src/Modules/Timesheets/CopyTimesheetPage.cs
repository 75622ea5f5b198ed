/*
 * Lets the user pick a from/to date range and save a copy of a timesheet, while showing that
 * timesheet's details. On each activation it sets the back command and limits both date pickers to
 * one month before today. It then binds both dates both ways and the save button to the view
 * model, with those bindings released on deactivation.
 */
using System.Reactive.Disposables;
using MobileTimesheet.Controls.ViewCells;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileTimesheet.Modules.Timesheets
{
    /// <summary>
    /// Copy timesheet page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CopyTimesheetPage : BaseContentPage<CopyTimesheetViewModel>
    {
        public CopyTimesheetPage()
        {
            InitializeComponent();
            this.WhenActivated(disposable => {
                TitleView.BackCommand = ViewModel.GoBackToRoot;
                DatePickerFrom.MinimumDate = System.DateTime.Today.AddMonths(-1);
                DatePickerTo.MinimumDate = System.DateTime.Today.AddMonths(-1);

                this.Bind(ViewModel, vm => vm.CopyDateFrom, v => v.DatePickerFrom.Date)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.CopyDateTo, v => v.DatePickerTo.Date)
                    .DisposeWith(disposable);
                
                this.BindCommand(ViewModel, vm => vm.Save, v => v.SaveButton)
                    .DisposeWith(disposable);

                // FillData assigns plain values once per activation, so later view model changes
                // to these fields won't refresh the labels.
                FillData(ViewModel);
            });
        }

        private void FillData(CopyTimesheetViewModel viewModel)
        {
            StatusLabel.Text = viewModel.Status;
            ProjectLabel.Text = viewModel.Project;
            LocationLabel.Text = viewModel.Location;
            ActivityLabel.Text = viewModel.Activity;
            ShiftLabel.Text = viewModel.Shift;
            Approver1Label.Text = viewModel.Approver1;
            Approver2Label.Text = viewModel.Approver2;
            // The training block's visibility follows the view model flag, independent of whether
            // a description is set.
            TrainingRootLayout.IsVisible = viewModel.IsTrainingMeetingVisible;
            TrainingDescriptionLabel.Text = viewModel.TrainingMeetingDescription;
        }
    }
}
