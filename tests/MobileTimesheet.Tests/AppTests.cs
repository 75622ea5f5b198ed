using System.Linq;
using MobileTimesheet.Modules;
using MobileTimesheet.Modules.Calendars;
using MobileTimesheet.Modules.Profiles;
using MobileTimesheet.Modules.Timesheets;
using Xamarin.Forms;
using Xunit;

namespace MobileTimesheet.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void ACleanDeviceStartsOnLogin()
        {
            Start();
            Assert.IsType<LoginPage>(Current);
        }

        [Fact]
        public void LoginWithATenantReachesTheThreeTabs()
        {
            SignIn();

            var main = Assert.IsType<MainPage>(On(() => ((NavigationPage)App.MainPage).CurrentPage));
            Assert.Equal(new[] { typeof(CalendarPage), typeof(MyTimesheetsPage), typeof(ProfilePage) }, On(() => main.Children.Select(c => c.GetType()).ToArray()));
            Assert.IsType<CalendarPage>(Current);
            Assert.Equal("Aisyah Rahman", Find<Label>("EmployeeNameLabel").Text);
        }
    }
}
