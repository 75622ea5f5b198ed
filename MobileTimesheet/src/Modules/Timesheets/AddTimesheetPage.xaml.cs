/*
 * Builds the timesheet entry page and connects each control to AddTimesheetViewModel through
 * ReactiveUI bindings. The constructor sets the item templates and picker display paths once. It
 * then registers a WhenActivated block that runs each time the page activates. That block reads a
 * few edit-mode flags directly, binds pickers, time pickers, switches, labels and editors, asks
 * the view-model to fetch any lookup lists it lacks, and binds the action buttons to commands.
 * Every binding is added to the activation's disposable, so they are all removed together on
 * deactivation and created again on the next activation.
 */
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MobileTimesheet.Controls;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;

namespace MobileTimesheet.Modules.Timesheets
{
    public partial class AddTimesheetPage : BaseContentPage<AddTimesheetViewModel>
    {
        #region Ctor

        public AddTimesheetPage()
        {
            // InitializeComponent must run first because the named controls used below are created
            // by the XAML it loads.
            InitializeComponent();
            // Both repeated layouts get their item templates in code: each OverTimesLayout item
            // view comes from LoadDataTemplate, and StacklayoutAttachments uses the template
            // returned by CreateAttachmentTemplate.
            BindableLayout.SetItemTemplate(OverTimesLayout, new DataTemplate(LoadDataTemplate));
            BindableLayout.SetItemTemplate(StacklayoutAttachments, CreateAttachmentTemplate());

            // The pickers hold whole objects, so ItemDisplayBinding chooses the text shown for
            // each item. Shift, overtime type, project, activity and location show a Description
            // property, and both approver pickers show a Name property.
            this.ShiftPicker.ItemDisplayBinding = new Binding("Description");
            this.OvertimeTypePicker.ItemDisplayBinding = new Binding("Description");
            this.ProjectPicker.ItemDisplayBinding = new Binding("Description");
            this.ActivityPicker.ItemDisplayBinding = new Binding("Description");
            this.LocationPicker.ItemDisplayBinding = new Binding("Description");
            this.Approver1Picker.ItemDisplayBinding = new Binding("Name");
            this.Approver2Picker.ItemDisplayBinding = new Binding("Name");

            // Everything inside this callback runs on each activation and uses the ViewModel
            // present at that moment, not only once at construction.
            this.WhenActivated(disposable =>
            {
                // IsBusy passes through ReverseBool before it reaches the page's IsEnabled, so the
                // enabled state follows the busy flag as that function maps it.
                this.OneWayBind(ViewModel, vm => vm.IsBusy, v => v.IsEnabled, ReverseBool)
                    .DisposeWith(disposable);

                // These edit-mode checks are plain assignments, not bindings. They read
                // IsInEditMode once per activation and do not react if it changes while the page
                // is shown.
                if (ViewModel.IsInEditMode)
                    TitleView.Title = "Edit Timesheet";

                DraftGrid.IsVisible = ViewModel.IsInEditMode;
                CopyButton.IsVisible = ViewModel.IsInEditMode;
                PrevNextButtonGrid.IsVisible = ViewModel.IsInEditMode;

                // The title view's back button runs GoBackToRoot instead of the default back
                // navigation.
                TitleView.BackCommand = ViewModel.GoBackToRoot;

                // Bind is two-way, so StatusLabel.Text also flows back into Status. The remarks
                // and approver comment sections use OneWayBind and only display values from the
                // view-model.
                this.Bind(ViewModel, vm => vm.Status, v => v.StatusLabel.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.IsRemarksVisible, v => v.RemarksGrid.IsVisible)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.IsApproverCommentsVisible, v => v.ApproverCommentsGrid.IsVisible)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.Remarks, v => v.RemarksLabel.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.ApproverComments, v => v.ApproverCommentsLabel.Text)
                    .DisposeWith(disposable);

                // MaximumDate is copied once, before the date binding, so the picker's upper limit
                // is set before SelectedDate is pushed into it. A later change to MaximumDate is
                // not picked up.
                DatePicker.MaximumDate = ViewModel.MaximumDate;
                this.Bind(ViewModel, vm => vm.SelectedDate, v => v.DatePicker.Date)
                    .DisposeWith(disposable);

                // Each picker's ItemsSource binding comes before its SelectedItem binding, so the
                // list is in place when the view-model's current selection is first applied.
                this.OneWayBind(ViewModel, vm => vm.Projects, v => v.ProjectPicker.ItemsSource)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.SelectedProject, v => v.ProjectPicker.SelectedItem)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.Locations, v => v.LocationPicker.ItemsSource)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.SelectedLocation, v => v.LocationPicker.SelectedItem)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.Activities, v => v.ActivityPicker.ItemsSource)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.SelectedActivity, v => v.ActivityPicker.SelectedItem)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.Shifts, v => v.ShiftPicker.ItemsSource)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.SelectedShift, v => v.ShiftPicker.SelectedItem)
                    .DisposeWith(disposable);

                // The approver pickers list FilteredApprover1 and FilteredApprover2, not
                // Supervisors, although Supervisors is the list fetched below.
                this.OneWayBind(ViewModel, vm => vm.FilteredApprover1, v => v.Approver1Picker.ItemsSource)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.SelectedApprover1, v => v.Approver1Picker.SelectedItem)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.FilteredApprover2, v => v.Approver2Picker.ItemsSource)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.SelectedApprover2, v => v.Approver2Picker.SelectedItem)
                    .DisposeWith(disposable);

                // Each lookup list is fetched only when it is null or empty, so reactivating a
                // page that already holds the data sends no new request. Observable.Return with
                // InvokeCommand fires the command once. If the command cannot execute at that
                // moment, InvokeCommand skips it and it is not retried during this activation.
                if (ViewModel.Projects == null || !ViewModel.Projects.Any())
                    Observable.Return(Unit.Default)
                              .InvokeCommand(ViewModel.GetProjects);

                if (ViewModel.Locations == null || !ViewModel.Locations.Any())
                    Observable.Return(Unit.Default)
                              .InvokeCommand(ViewModel.GetLocations);

                if (ViewModel.Supervisors == null || !ViewModel.Supervisors.Any())
                    Observable.Return(Unit.Default)
                              .InvokeCommand(ViewModel.GetSupervisors);

                if (ViewModel.Shifts == null || !ViewModel.Shifts.Any())
                    Observable.Return(Unit.Default)
                              .InvokeCommand(ViewModel.GetShifts);

                if (ViewModel.OvertimeTypes == null || !ViewModel.OvertimeTypes.Any())
                    Observable.Return(Unit.Default)
                              .InvokeCommand(ViewModel.GetOvertimeTypes);

                // The training section is visible only while IsTrainingOrMeeting is true. Its
                // description editor stays two-way bound whether or not the section is shown.
                this.OneWayBind(ViewModel, vm => vm.IsTrainingOrMeeting, v => v.TrainingRootLayout.IsVisible)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.TrainingOrMeetingDescription, v => v.TrainingDescriptionEditor.Text)
                    .DisposeWith(disposable);

                // CanEditWorkingHour enables or disables the from time, the to time and the
                // next-day checkbox together. Their values stay two-way bound even while they are
                // disabled.
                this.Bind(ViewModel, vm => vm.WorkedHoursFrom, v => v.WorkedHoursFromTimePicker.Time)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.CanEditWorkingHour, v => v.WorkedHoursFromTimePicker.IsEnabled)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.WorkedHoursTo, v => v.WorkedHoursToPicker.Time)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.CanEditWorkingHour, v => v.WorkedHoursToPicker.IsEnabled)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.IsWorkedHoursNextDay, v => v.WorkedHoursNextDayIndicator.IsChecked)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.CanEditWorkingHour, v => v.WorkedHoursNextDayIndicator.IsEnabled)
                    .DisposeWith(disposable);

                // The overtime switch has two bindings: CanAddOvertime decides whether it can be
                // toggled, and IsOvertimeToggled carries its on/off state in both directions. The
                // overtime grid's visibility follows a separate property, IsOvertime.
                this.OneWayBind(ViewModel, vm => vm.CanAddOvertime, v => v.OvertimeSwitch.IsEnabled)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.IsOvertimeToggled, v => v.OvertimeSwitch.IsToggled)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.IsOvertime, v => v.OvertimeGrid.IsVisible)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.OvertimeTypes, v => v.OvertimeTypePicker.ItemsSource)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.SelectedOvertimeType, v => v.OvertimeTypePicker.SelectedItem)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.OvertimeHoursFrom, v => v.OvertimeHoursFromTimePicker.Time)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.OvertimeHoursTo, v => v.OvertimeHoursToTimePicker.Time)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.IsAddOneDay, v => v.AddOneDayCheckbox.IsChecked)
                    .DisposeWith(disposable);

                // The total overtime label, the save-overtime button text and the cancel button
                // visibility are display-only values supplied by the view-model.
                this.OneWayBind(ViewModel, vm => vm.TotalActualOvertimeHours, v => v.TotalActualOvertimeHoursLabel.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.SaveOTText, v => v.SaveOTButton.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.IsCancelOTVisible, v => v.CancelOTButton.IsVisible)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, vm => vm.OvertimeDescription, v => v.OvertimeDescriptionEditor.Text)
                    .DisposeWith(disposable);

                // BindCommand connects each button to its command, so a press runs the command and
                // the command's CanExecute governs whether the button is enabled.
                this.BindCommand(ViewModel, vm => vm.Save, v => v.SaveButton)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, vm => vm.Delete, v => v.DeleteButton)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, vm => vm.Submit, v => v.SubmitButton)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, vm => vm.GoToPrevDetail, v => v.PrevButton)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, vm => vm.GoToNextDetail, v => v.NextButton)
                    .DisposeWith(disposable);

                // CopyButton's command is bound in every mode, but the button was hidden above
                // unless IsInEditMode is true.
                this.BindCommand(ViewModel, vm => vm.CopyTimesheet, v => v.CopyButton)
                    .DisposeWith(disposable);
            });
        }

        #endregion
    }
}
