/*
 * Binds a timesheet-submission page to its view model each time it is activated: a select-all
 * checkbox, a tap command, the timesheet list and the submit command, then runs the load command
 * once; all of these are disposed on deactivation.
 */
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileTimesheet.Modules.Timesheets
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SubmitTimesheetsPage : BaseContentPage<SubmitTimesheetsViewModel>
	{
		public SubmitTimesheetsPage()
		{
			InitializeComponent();

			this.WhenActivated(disposable =>
			{
				TitleView.BackCommand = ViewModel.GoBackToRoot;

				this.Bind(ViewModel, vm => vm.IsAllChecked, v => v.IsAllCheckBox.IsChecked)
					.DisposeWith(disposable);

				this.BindCommand(ViewModel, vm => vm.CheckAll, v => v.AllCheckTapGesture)
					.DisposeWith(disposable);

				this.OneWayBind(ViewModel, vm => vm.Timesheets, v => v.TimesheetsCollectionView.ItemsSource)
					.DisposeWith(disposable);

				this.BindCommand(ViewModel, vm => vm.Submit, v => v.SubmitButton)
					.DisposeWith(disposable);

				// Placed last so the list binding exists before loaded timesheets arrive; this
				// load runs again on every activation.
				Observable.Return(Unit.Default)
					.InvokeCommand(ViewModel.GetTimesheets)
					.DisposeWith(disposable);
			});
		}
	}
}
