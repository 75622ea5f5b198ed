/*
 * Registers ApplicationMethod with the Xamarin.Forms dependency service, so shared code can close
 * the app by finishing the current activity and the activities below it in its task.
 */
using Android.App;
using MobileTimesheet.Interfaces;
using Java.IO;
using Application = Android.App.Application;

[assembly: Xamarin.Forms.Dependency(typeof(MobileTimesheet.Droid.Implementation.ApplicationMethod))]
namespace MobileTimesheet.Droid.Implementation
{
    public class ApplicationMethod : IApplicationMethod
    {
        public void CloseApplication()
        {
            var activity = Xamarin.Essentials.Platform.CurrentActivity;
            // When no activity is current, the null-conditional call does nothing.
            activity?.FinishAffinity();
        }
    }
}
