/*
 * Fills a timesheet list cell each time a non-null view model is assigned. Date, activity,
 * location, shift and project text are copied once, while status text, status colour and image are
 * bound so later changes still show. Each new view model replaces the previous set of bindings, so
 * a reused cell stops tracking the old one.
 */
using MobileTimesheet.Controls.ViewCells;
using ReactiveUI;
using ReactiveUI.XamForms;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Xamarin.Forms;

namespace MobileTimesheet.Controls.ViewCells
{
    public partial class TimesheetViewCell : ReactiveContentView<TimesheetViewModel>
    {
        private readonly ColorTypeConverter _colorTypeConverter;

        /// <summary>
        /// The bindings made for the current view model; a reused cell drops them for the next one.
        /// </summary>
        private readonly SerialDisposable _bindings = new SerialDisposable();

        public TimesheetViewCell()
        {
            InitializeComponent();

            // Created before the subscription below, which can fire at once for an existing view
            // model and reach the colour binding.
            _colorTypeConverter = new ColorTypeConverter();

            this.WhenAnyValue(x => x.ViewModel)
                .Where(x => x != null)
                .Do(PopulateFromViewModel)
                .Subscribe();
        }

        private void PopulateFromViewModel(TimesheetViewModel viewModel)
        {
            var bindings = new CompositeDisposable();
            // Assigning the new composite disposes the previous one, ending the old view model's
            // bindings before new ones start.
            _bindings.Disposable = bindings;
            DateLabel.Text = viewModel.TimesheetDate;
            ActivityLabel.Text = viewModel.Activity?.ToUpperInvariant();
            LocationLabel.Text = viewModel.Location?.ToUpperInvariant();
            ShiftLabel.Text = ViewModel.ShiftLabel;
            ProjectNameLabel.Text = viewModel.Project?.ToUpperInvariant();

            this.OneWayBind(ViewModel, vm => vm.StatusLabel, v => v.StatusLabel.Text).DisposeWith(bindings);
            this.OneWayBind(ViewModel, vm => vm.StatusColor, v => v.StatusLabel.TextColor, HexToColorConverter).DisposeWith(bindings);
            this.OneWayBind(ViewModel, vm => vm.ImageSource, v => v.TimesheetImage.Source, FilenameToImageSourceConverter).DisposeWith(bindings);
        }

        private ImageSource FilenameToImageSourceConverter(string value)
        => ImageSource.FromFile(value);

        private Color HexToColorConverter(string value)
        => (Color)_colorTypeConverter.ConvertFromInvariantString(value);
    }
}
