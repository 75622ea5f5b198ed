/*
 * Code-behind for the profile screen. Each time the page activates, it fills the menu layout from
 * the view model, wires the logout and download-setup buttons to commands, starts a profile load
 * and shows the version number.
 */
using ReactiveUI;
using Rg.Plugins.Popup.Pages;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileTimesheet.Modules.Profiles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : BaseContentPage<ProfileViewModel>
    {
        public ProfilePage()
        {
            InitializeComponent();

            // The block runs again on every activation, and bindings added to disposable are
            // released on deactivation.
            this.WhenActivated(disposable =>
            {

                // Menus is read directly, so ViewModel must already be set when activation
                // happens.
                BindableLayout.SetItemsSource(ProfileCollectionView, ViewModel.Menus);

                // commands

                this.BindCommand(ViewModel,
                          vm => vm.Logout,
                          v => v.LogoutButton)
                        .DisposeWith(disposable);

                this.BindCommand(ViewModel,
                          vm => vm.DownloadSetup,
                          v => v.DownloadSetupButton)
                        .DisposeWith(disposable);

                // Emits a single value, so LoadProfile is invoked once per activation.
                Observable.Return(Unit.Default).InvokeCommand(ViewModel.LoadProfile);

                // primitive

                this.OneWayBind(ViewModel,
                        vm => vm.VersionNumber,
                        v => v.VersionLabel.Text)
                        .DisposeWith(disposable);
            });

        }
    }

}
