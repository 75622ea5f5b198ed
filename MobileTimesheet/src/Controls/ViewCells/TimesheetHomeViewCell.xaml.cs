/*
 * Fills a timesheet cell from its view model whenever a non-null one is assigned. Activity,
 * location, shift and project text are copied once, while status text, status colour and image
 * stay bound to later changes. The previous entry's bindings are disposed on reassignment, so a
 * reused cell follows only its current entry.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using ReactiveUI;
using ReactiveUI.XamForms;

using Xamarin.Forms;

namespace MobileTimesheet.Controls.ViewCells {
    public partial class TimesheetHomeViewCell : ReactiveContentView<TimesheetViewModel> {
        private readonly ColorTypeConverter _colorTypeConverter;

        /// <summary>
        /// The bindings made for the current entry; a reused cell drops them for the next one.
        /// </summary>
        private readonly SerialDisposable _bindings = new SerialDisposable();

        public TimesheetHomeViewCell() {
            InitializeComponent();
            _colorTypeConverter = new ColorTypeConverter();

            this.WhenAnyValue(x => x.ViewModel)
            .Where(x => x != null)
            .Do(PopulateFromViewModel)
            .Subscribe();
        }

        private void PopulateFromViewModel(TimesheetViewModel viewModel) {
            var bindings = new CompositeDisposable();
            // Assigning to the SerialDisposable disposes the previous entry's bindings.
            _bindings.Disposable = bindings;
            // Copied, not bound; a null activity leaves the text null through the
            // null-conditional.
            ActivityLabel.Text = viewModel.Activity?.ToUpperInvariant();
            LocationLabel.Text = viewModel.Location?.ToUpperInvariant();
            ShiftLabel.Text = ViewModel.ShiftLabel;
            ProjectNameLabel.Text = viewModel.Project?.ToUpperInvariant();

            // These bindings are created again each time a different non-null entry is assigned,
            // and the earlier ones are disposed.
            this.OneWayBind(ViewModel, vm => vm.StatusLabel, v => v.StatusLabel.Text).DisposeWith(bindings);

            this.OneWayBind(ViewModel, vm => vm.StatusColor, v => v.StatusLabel.TextColor, HexToColorConverter).DisposeWith(bindings);

            this.OneWayBind(ViewModel, vm => vm.ImageSource, v => v.TimesheetImage.Source, FilenameToImageSourceConverter).DisposeWith(bindings);
        }

        private ImageSource FilenameToImageSourceConverter(string value) {
            return ImageSource.FromFile(value);
        }

        private Color HexToColorConverter(string value) {
            // Parses the string with the Xamarin.Forms colour converter, so "#FF0000" yields red.
            return (Color) _colorTypeConverter.ConvertFromInvariantString(value);
        }
    }
}
