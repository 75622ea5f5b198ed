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
        /// <summary>
        /// Runs on each activation; every binding and handler is tied to disposable, so they are
        /// released when the page deactivates and are not stacked on the next activation.
        /// </summary>
        void WhenActivated(CompositeDisposable disposable)
        {
            try
            {
                TitleView.BackCommand = ViewModel?.GoBackToRoot;

                RemarksGrid.IsVisible = false;
                ApproverCommentsGrid.IsVisible = false;
                FillData(ViewModel);

                // The handler does nothing, so interactions raised by the view model complete
                // without any prompt on this page.
                ViewModel?.TimesheetInteraction.RegisterHandler(_ => {})
                    .DisposeWith(disposable);

                // The page is disabled while the view model is busy, blocking repeat taps during
                // work.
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
                // Any failure during setup is only logged, so later bindings in the block may not
                // exist.
                ViewModel.Log().Error(e, nameof(DetailTimesheetPage) + "/WhenActivated");
            }
        }
    }
}
