/*
 * Ties the login form's controls to the view model with ReactiveUI bindings that exist only while
 * the page is active. Entry texts, the tenant entry's visibility, the offline switch and its
 * container's visibility sync both ways, the login button runs the Login command, and the version
 * label only reads. Each binding goes into the activation disposable, so all are removed on
 * deactivation and rebuilt on the next activation.
 */
using MobileTimesheet.Modules.Profiles;
using ReactiveUI;
using Refit;
using Splat;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileTimesheet.Modules.Profiles
{
    public partial class LoginPage : BaseContentPage<LoginViewModel>
    {
        public LoginPage()
        {
            // Must run before the bindings, because the named controls they reference are created
            // by the XAML load.
            this.InitializeComponent();

            this.WhenActivated(disposable =>
            {
                this.Bind(
                    ViewModel,
                    vm => vm.TenantID,
                    v => v.TenantIdEntry.Text)
                    .DisposeWith(disposable);

                this.Bind(
                    ViewModel,
                    vm => vm.ShowTenantID,
                    v => v.TenantIdEntry.IsVisible)
                    .DisposeWith(disposable);

                this.Bind(
                    ViewModel,
                    vm => vm.EmployeeNumber,
                    v => v.EmployeeNumberEntry.Text)
                    .DisposeWith(disposable);

                this.Bind(
                    ViewModel,
                    vm => vm.Password,
                    v => v.PasswordEntry.Text)
                    .DisposeWith(disposable);

                this.BindCommand(
                    ViewModel,
                    vm => vm.Login,
                    v => v.LoginButton)
                    .DisposeWith(disposable);

                // One-way, so the label shows the view model's version value but never writes back
                // to it.
                this.OneWayBind(
                    ViewModel,
                    vm => vm.VersionNumber,
                    v => v.VersionLabel.Text)
                    .DisposeWith(disposable);

                this.Bind(
                   ViewModel,
                   vm => vm.IsOfflineLogin,
                   v => v.OfflineSwitch.IsToggled)
                   .DisposeWith(disposable);

                this.Bind(
                   ViewModel,
                   vm => vm.IsOfflineLoginEnabled,
                   v => v.OfflineSwitchContainer.IsVisible)
                   .DisposeWith(disposable);
            });
        }
    }
}
