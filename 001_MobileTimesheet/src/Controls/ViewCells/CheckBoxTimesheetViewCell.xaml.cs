using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileTimesheet.Controls.ViewCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CheckBoxTimesheetViewCell : ReactiveContentView<CheckBoxTimesheetViewModel>
	{
		private readonly ColorTypeConverter _colorTypeConverter;

		public CheckBoxTimesheetViewCell()
		{
			InitializeComponent();
			_colorTypeConverter = new ColorTypeConverter();

			// This runs again each time a new non-null view model is assigned, as happens when the
			// row is reused.
			this.WhenAnyValue(x => x.ViewModel)
				.Where(x => x != null)
				.Do(UpdateView)
				.Subscribe();
		}

		private void UpdateView(CheckBoxTimesheetViewModel viewModel)
		{
			this.Bind(ViewModel, vm => vm.IsChecked, v => v.CheckBox.IsChecked);

			ViewTapGesture.Command = new Command(() =>
			{
				// Execute returns a cold observable, so nothing runs until Subscribe. The
				// requested state is the opposite of the current IsChecked, which makes each tap a
				// toggle.
				viewModel.Check.Execute(!ViewModel.IsChecked).Subscribe();
			});

			// These labels are set once per view model and do not follow later changes; only the
			// status text and colour are bound. Activity and Project must be non-null, while
			// Location may be null.
			DateLabel.Text = ViewModel.TimesheetDate;
			ActivityLabel.Text = viewModel.Activity.ToUpperInvariant();
			ProjectNameLabel.Text = viewModel.Project.ToUpperInvariant();
			ShiftLabel.Text = ViewModel.ShiftLabel;
			LocationLabel.Text = viewModel.Location?.ToUpperInvariant();

			this.OneWayBind(ViewModel, vm => vm.StatusLabel, v => v.StatusLabel.Text);
			this.OneWayBind(ViewModel, vm => vm.StatusColor, v => v.StatusLabel.TextColor, HexToColorConverter);
		}

		private Color HexToColorConverter(string value)
		{
			return (Color) _colorTypeConverter.ConvertFromInvariantString(value);
		}
	}
}
