// Stand-in for the Xamarin.Forms Android platform, headless: Forms.Init installs platform
// services on one main loop, registers the exported renderers and dependencies, and the app's
// pages get Appearing/Disappearing as they are shown and hidden; alerts are answered through the
// device's dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ReactiveUI;
using Splat;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Android.OS
{
    /// <summary>
    /// Init starts the main loop and installs the headless services, renderers and schedulers on
    /// each call, but subscribes the alert handler and hooks HeadlessPlatform.Refresh to
    /// MainLoop.AfterWork only on the first call, so a second Init does not answer alerts twice.
    /// Refresh rebuilds the shown chain from the top modal page, else the main page, down through
    /// each container's CurrentPage. It sends Disappearing to pages that dropped out, innermost
    /// first, then Appearing to the shown ones, outermost first. Bundle holds no data here, unlike
    /// Android's.
    /// </summary>
    public class Bundle
    {
    }
}

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportCellAttribute : HandlerAttribute
    {
        public ExportCellAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportImageSourceHandlerAttribute : HandlerAttribute
    {
        public ExportImageSourceHandlerAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            MainLoop.EnsureStarted();
            HeadlessPlatform.Activity = activity;
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HeadlessResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportCellAttribute), typeof(ExportImageSourceHandlerAttribute) });
            RxApp.MainThreadScheduler = new SynchronizationContextScheduler(MainLoop.Invoke(() => SynchronizationContext.Current));
            Locator.CurrentMutable.RegisterConstant(new ReactiveUI.XamForms.ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            if (!IsInitialized)
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName, async (page, alert) =>
                {
                    var answer = await DeviceDialogs.Ask("alert", alert.Title, alert.Message);
                    alert.SetResult(alert.Accept != null && DeviceDialogs.IsYes(answer));
                });
                MainLoop.AfterWork += HeadlessPlatform.Refresh;
            }

            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Keeps the shown pages appearing and the hidden ones disappearing, as the device does.
    /// </summary>
    public static class HeadlessPlatform
    {
        private static List<Page> _shown = new List<Page>();

        /// <summary>The activity the app runs in.</summary>
        public static global::Android.Content.Context Activity { get; internal set; }

        /// <summary>The pages now on screen, outermost first.</summary>
        public static IReadOnlyList<Page> Shown => _shown;

        /// <summary>The innermost page on screen (a modal page above all).</summary>
        public static Page CurrentPage => _shown.LastOrDefault();

        public static void Refresh()
        {
            var shown = new List<Page>();
            var application = Application.Current;
            var page = application?.MainPage;
            var modal = page?.Navigation.ModalStack.LastOrDefault();
            for (var current = modal ?? page; current != null; current = (current as IPageContainer<Page>)?.CurrentPage)
            {
                shown.Add(current);
            }

            foreach (var hidden in _shown.Where(p => !shown.Contains(p)).Reverse())
            {
                hidden.SendDisappearing();
            }

            _shown = shown;
            foreach (var visible in shown)
            {
                // A page on screen has its platform side, so its pending alerts are shown.
                visible.IsPlatformEnabled = true;
                visible.SendAppearing();
            }
        }
    }

    internal class HeadlessPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !MainLoop.IsMainThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                default: return 16;
            }
        }

        /// <summary>
        /// Gives a fixed size capped at 100 by 20 instead of measuring a native view as Android
        /// does.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 20)));

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            new System.Net.Http.HttpClient().GetStreamAsync(uri);

        /// <summary>
        /// Throws here, where Android returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// Only prints the address; Android opens it in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("open " + uri);

        public void QuitApplication() => Environment.Exit(0);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainLoop.Post(() =>
            {
                if (!callback()) timer.Dispose();
            }), null, interval, interval);
        }
    }

    internal class HeadlessTicker : Ticker
    {
        private Timer _timer;

        protected override void DisableTimer() => _timer?.Dispose();

        protected override void EnableTimer() =>
            _timer = new Timer(_ => MainLoop.Post(() => SendSignals()), null, 16, 16);
    }

    internal class HeadlessDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed sizes here; Android reads them from the real display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    internal class HeadlessResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>Shows the app: it starts, and its main page appears.</summary>
        public void LoadApplication(Application application) =>
            MainLoop.Invoke(() =>
            {
                Application.SetCurrentApplication(application);
                application.SendStart();
            });
    }
}
