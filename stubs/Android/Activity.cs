// Stand-in for Android's activities and Xamarin.Essentials' platform hook: an activity is a
// context; Platform.Init starts a launch of the app and remembers the current activity.
namespace Android.App
{
    public class Activity : Android.Content.Context
    {
        public bool IsFinished { get; private set; }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        /// <summary>What Android does when it launches the activity.</summary>
        public void PerformCreate(Android.OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);

        /// <summary>Ends this activity and those below it: the app closes.</summary>
        public void FinishAffinity() => IsFinished = true;
    }
}

namespace Android.App
{
    public class Application : Android.Content.Context
    {
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public sealed class ActivityAttribute : System.Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Android.App.Activity CurrentActivity { get; private set; }

        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
            CurrentActivity = activity;
            VersionTracking.BeginLaunch();
        }
    }
}
