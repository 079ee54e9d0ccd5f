/*
 * Stand-in for the phone platform that Xamarin.Forms runs on (the Android/iOS Forms.Init): sets
 * Device.PlatformServices (main thread, timers, ticker, named sizes, hashes), Device.Info and the
 * idiom, registers an ISystemResourcesProvider, and lets XAML find the controls' assemblies that
 * the platform project would ship (the Syncfusion names resolve to the stand-ins' assembly).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public static class HostPlatform
    {
        private static readonly object InitLock = new object();

        public static MainThreadDispatcher MainThread { get; private set; }

        /// <summary>Uris the app asked the platform to open.</summary>
        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        /// <summary>
        /// Starts the platform once per process: a phone (or tablet) running Android.
        /// </summary>
        public static void Init(TargetIdiom idiom = TargetIdiom.Phone)
        {
            lock (InitLock)
            {
                if (MainThread == null)
                {
                    MainThread = new MainThreadDispatcher();
                    AppDomain.CurrentDomain.AssemblyResolve += ResolveControlAssembly;
                    Device.PlatformServices = new PlatformServices();
                    Device.Info = new HostDeviceInfo();
                    DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                }
                Device.SetIdiom(idiom);
            }
        }

        /// <summary>
        /// The controls' XAML names Syncfusion assemblies; their stand-ins live in the Stubs
        /// assembly, which is handed out in their place.
        /// </summary>
        private static Assembly ResolveControlAssembly(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name).Name;
            return name.StartsWith("Syncfusion.", StringComparison.Ordinal)
                ? typeof(Syncfusion.XForms.Buttons.SfRadioButton).Assembly
                : null;
        }

        private class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !MainThread.IsMainThread;

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => MainThread.BeginInvoke(action);

            public Ticker CreateTicker() => new HostTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    var bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                    return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
                }
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 12;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Body: return 16;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
                Task.FromException<Stream>(new NotSupportedException("The host has no network."));

            public IIsolatedStorageFile GetUserStoreForApplication() =>
                throw new NotSupportedException("The host has no application store.");

            public void OpenUriAction(Uri uri)
            {
                lock (OpenedUris)
                {
                    OpenedUris.Add(uri);
                }
            }

            /// <summary>Calls back on the main thread each interval until the callback returns false.</summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => MainThread.BeginInvoke(() =>
                {
                    if (!callback())
                    {
                        timer.Dispose();
                    }
                }), null, interval, interval);
            }

            public void QuitApplication()
            {
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 20)));
        }

        private class HostTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer()
            {
                _timer = new Timer(_ => MainThread.BeginInvoke(() => SendSignals()), null, 0, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>A 360x640 point screen at twice the pixel density, held upright.</summary>
        private class HostDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(720, 1280);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 2;
        }

        private class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
