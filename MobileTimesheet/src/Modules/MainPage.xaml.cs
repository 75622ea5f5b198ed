/*
 * Tabbed page that, each time it is activated, gives its tabs the child view models held by its
 * own MainViewModel, so page and tabs share the same instances.
 */
using MobileTimesheet.Modules;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;
using ReactiveUI.XamForms;
using ReactiveUI;

namespace MobileTimesheet.Modules {
    public partial class MainPage : ReactiveTabbedPage<MainViewModel> {
        public MainPage() {
            InitializeComponent();

            // The tabs are wired inside activation, so they pick up whatever view model this page
            // holds at that moment.
            this.WhenActivated(disposable => {
                HomePage.ViewModel = this.ViewModel.CalendarViewModel;
                ProfilePage.ViewModel = this.ViewModel.ProfileViewModel;
                MyTimesheetsPage.ViewModel = this.ViewModel.MyTimesheetsViewModel;
            });
        }
    }
}
