// Test-only platform for Xamarin.Forms (main-thread work runs at once; the platform name is
// settable) and the datalogger text the tests start from.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Common.Bluetooth.Xamarin.Services;
using Common.Bluetooth.Xamarin.ViewModels;
using nexus.protocols.ble;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Tests.Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bluetooth.Tests
{
    public static class BleHost
    {
        /// <summary>
        /// This is the same sample logger text the app tests use, with nothing appended.
        /// </summary>
        public const string Logger = SampleLoggers.Logger;

        /// <summary>
        /// RuntimePlatform returns this value. Adapter resets it on every call, so a test that sets
        /// Android must set it after building its adapter.
        /// </summary>
        public static string Platform { get; set; } = "Test";

        private static bool initialized;

        public static DataloggerFileAdapter Adapter(string text)
        {
            // Xamarin.Forms platform services are installed once per process, on the first adapter
            // a test builds.
            if (!initialized)
                Device.PlatformServices = new Services();
            initialized = true;
            Platform = "Test";
            return DataloggerFileAdapter.Parse(text);
        }

        /// <summary>
        /// The logger at the given index is wrapped in a peripheral view model and the connection
        /// is opened through the service. The connected view model returned by the service is
        /// passed back to the caller.
        /// </summary>
        public static async Task<BlePeripheralViewModel> Connect(BluetoothService service, DataloggerFileAdapter adapter, int index = 0)
        {
            return await service.OpenConnection(new BlePeripheralViewModel(adapter.Loggers[index]));
        }

        /// <summary>
        /// The helper fails if the task hasn't finished within 5 seconds. It doesn't cancel the
        /// task. WhenAny doesn't rethrow, so a faulted task passes here, and callers that need the
        /// result or the exception must await the task themselves.
        /// </summary>
        public static async Task Within(Task task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
        }

        /// <summary>
        /// BeginInvokeOnMainThread runs the action at once on the calling thread, and
        /// IsInvokeRequired is false, so main-thread work in the code under test runs
        /// synchronously. StartTimer never calls its callback, so timer-driven work never runs.
        /// Named sizes are always 14 and named colors are always Color.Default.
        /// </summary>
        private class Services : IPlatformServices
        {
            public bool IsInvokeRequired => false;
            public string RuntimePlatform => Platform;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public void BeginInvokeOnMainThread(Action action) => action();
            public Ticker CreateTicker() => null;
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => input;
            public string GetMD5Hash(string input) => input;
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(null);
            public IIsolatedStorageFile GetUserStoreForApplication() => null;
            public void OpenUriAction(Uri uri) { }
            public void StartTimer(TimeSpan interval, Func<bool> callback) { }
            public void QuitApplication() { }
        }
    }
}
