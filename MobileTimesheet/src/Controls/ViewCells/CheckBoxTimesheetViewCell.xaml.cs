/*
 * Shows one timesheet row with a check box. Each time a non-null view model is assigned, the row
 * rebinds the check state and status, copies the fixed labels once, and sets a tap to toggle the
 * check through the view model's Check command.
 */
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileTimesheet.Controls.ViewCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CheckBoxTimesheetViewCell : ReactiveContentView<CheckBoxTimesheetViewModel>
	{
		private readonly ColorTypeConverter _colorTypeConverter;

		/// <summary>
		/// The bindings made for the current view model; a reused row drops them for the next one.
		/// </summary>
		private readonly SerialDisposable _bindings = new SerialDisposable();

		public CheckBoxTimesheetViewCell()
		{
			InitializeComponent();
			_colorTypeConverter = new ColorTypeConverter();

			// A null view model is skipped, so the row keeps its last content.
			this.WhenAnyValue(x => x.ViewModel)
				.Where(x => x != null)
				.Do(UpdateView)
				.Subscribe();
		}

		private void UpdateView(CheckBoxTimesheetViewModel viewModel)
		{
			var bindings = new CompositeDisposable();
			// Assigning a new set disposes the previous model's bindings first.
			_bindings.Disposable = bindings;
			this.Bind(ViewModel, vm => vm.IsChecked, v => v.CheckBox.IsChecked).DisposeWith(bindings);

			ViewTapGesture.Command = new Command(() =>
			{
				// Sends the opposite of the current state; the two-way binding then updates the
				// check box.
				viewModel.Check.Execute(!ViewModel.IsChecked).Subscribe();
			});

			// Plain assignments, not bindings, so later changes to these properties only show once
			// a new view model is assigned.
			DateLabel.Text = ViewModel.TimesheetDate;
			ActivityLabel.Text = viewModel.Activity.ToUpperInvariant();
			ProjectNameLabel.Text = viewModel.Project.ToUpperInvariant();
			ShiftLabel.Text = ViewModel.ShiftLabel;
			LocationLabel.Text = viewModel.Location?.ToUpperInvariant();

			this.OneWayBind(ViewModel, vm => vm.StatusLabel, v => v.StatusLabel.Text).DisposeWith(bindings);
			this.OneWayBind(ViewModel, vm => vm.StatusColor, v => v.StatusLabel.TextColor, HexToColorConverter).DisposeWith(bindings);
		}

		private Color HexToColorConverter(string value)
		{
			// Parses the status colour string, so "#FF0000" becomes red.
			return (Color) _colorTypeConverter.ConvertFromInvariantString(value);
		}
	}
}
