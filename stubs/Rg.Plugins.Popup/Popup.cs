// Stand-in for Rg.Plugins.Popup: a popup page is shown as a Xamarin.Forms modal page.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) =>
            navigation.PushModalAsync(page, animate);

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true) =>
            navigation.PopModalAsync(animate);
    }
}
