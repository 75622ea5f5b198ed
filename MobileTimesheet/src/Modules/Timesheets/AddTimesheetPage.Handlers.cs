using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reactive.Linq;
using ReactiveUI;
using System.Reactive;
using ReactiveUI.XamForms;
using System;

namespace MobileTimesheet.Modules.Timesheets
{
    public partial class AddTimesheetPage : BaseContentPage<AddTimesheetViewModel>
    {
        /// <summary>
        /// Reverse bool value from TRUE --> FALSE and vice versa
        /// </summary>
        /// <param name="arg">Bool value to be reverse</param>
        /// <returns>Reversed bool value</returns>
        private bool ReverseBool(bool arg)
        {
            return !arg;
        }

        /// <summary>
        /// Intercepts the hardware back button event
        /// </summary>
        /// <returns>True if the back button press performs the intended action, false otherwise.</returns>
        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the default back navigation; GoBackToRoot handles it instead.
            Observable.Return(Unit.Default).InvokeCommand(ViewModel.GoBackToRoot);
            return true;
        }

        /// <summary>
        /// OnToggled Event handler for Overtime Switch.
        /// </summary>
        /// <param name="sender">Overtime Switch</param>
        /// <param name="e">Contains state of the Overtime Switch</param>
        private async void OvertimeSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                if (ViewModel.OverTimes != null && ViewModel.OverTimes.Count != 0 && e.Value == false && ViewModel.OvertimeSwitchIsBusy == false)
                {
                    ViewModel.OvertimeSwitchIsBusy = true;
                    // Flipping the switch back on re-raises Toggled; OvertimeSwitchIsBusy is
                    // already set, so that nested call skips the prompt and only resets
                    // IsTriggerFromShiftChange.
                    OvertimeSwitch.IsToggled = true;

                    // A shift change sets this flag through PropertyChanging, so the overtime
                    // prompt is skipped there and the shift prompt decides instead.
                    if (ViewModel.IsTriggerFromShiftChange == false)
                    {
                        if (await DisplayAlert("Confirmation", "Switch off Overtime will remove existing Overtime records, are you sure?", "YES", "NO"))
                        {
                            // Setting it off here raises Toggled again, which the busy flag lets
                            // through without a second prompt.
                            OvertimeSwitch.IsToggled = false;
                            ViewModel.OverTimes.Clear();
                            await System.Threading.Tasks.Task.Delay(1);
                        }
                    }

                    ViewModel.OvertimeSwitchIsBusy = false;
                }

                ViewModel.IsTriggerFromShiftChange = false;
            });
        }

        /// <summary>
        /// OnSelectedIndexChanged Event handler for ShiftPicker.
        /// </summary>
        /// <param name="sender">ShiftPicker</param>
        /// <param name="e">EventArgs</param>
        private async void ShiftPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                // PrevSelectedShiftIndex of -1 means no shift was chosen yet, so the first pick
                // never asks to remove overtime.
                if (ViewModel.OverTimes != null && ViewModel.OverTimes.Count != 0 && ViewModel.ChangeShiftIsBusy == false && ViewModel.PrevSelectedShiftIndex != -1)
                {
                    ViewModel.ChangeShiftIsBusy = true;
                    if (await DisplayAlert("Confirmation", "Change Shift will remove existing Overtime records, are you sure?", "YES", "NO"))
                    {
                        ViewModel.OverTimes.Clear();
                        ViewModel.IsOvertimeToggled = false;
                        // Saved only after confirmation so a later NO can restore this shift.
                        ViewModel.PrevSelectedShiftIndex = ((Picker)sender).SelectedIndex;
                    }
                    else
                    {
                        ((Picker)sender).SelectedIndex = ViewModel.PrevSelectedShiftIndex;
                    }
                    // Yields once so events raised by the changes above run while the busy flag is
                    // still set.
                    await System.Threading.Tasks.Task.Delay(1);
                }
                else if(sender != null)
                {
                    ViewModel.PrevSelectedShiftIndex = ((Picker)sender).SelectedIndex;
                }

                ViewModel.ChangeShiftIsBusy = false;
                ViewModel.IsTriggerFromShiftChange = false;
            });
        }

        /// <summary>
        /// PropertyChanging Event handler of ShiftPicker.
        /// </summary>
        /// <param name="sender">ShiftPicker</param>
        /// <param name="e">PropertyChangingEventArgs</param>
        private async void ShiftPicker_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            await Device.InvokeOnMainThreadAsync(() =>
            {
                // Runs before the picker index changes, so the Toggled handler can tell a shift
                // change from a user switching off overtime.
                ViewModel.IsTriggerFromShiftChange = true;
            });
        }
    }
}
