// Starts the app on the host stand-in over a datalogger text, with recorders for the orientation
// and share services that the platform projects would register.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Host;
using nexus.protocols.ble;
using TorbeRen;
using TorbeRen.Interfaces;
using TorbeRen.Orientation;
using Tests.Shared;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    public class AppHost
    {
        /// <summary>
        /// The download tests assert against these exact values: the trip span, the number of
        /// points, the alarm events and the alarm periods. Changing a reading or an event here
        /// changes their expected results. Other tests build variants by appending logger sections
        /// or option lines to this text, or by replacing parts of it.
        /// </summary>
        public const string Logger = SampleLoggers.Logger + @"
reading = 2026-12-20 08:00 44.8 4.9
reading = 2026-12-20 08:15 25.0 5.6
reading = 2026-12-20 08:30 46.0 8.6
reading = 2026-12-20 08:45 47.3 7.2
event = 2026-12-20 08:00 1 9 44.8
event = 2026-12-20 08:30 2 2 8.6
event = 2026-12-20 08:45 2 5 7.2
runtime = 0 0 45
alarmtime2 = 0 0 15
";

        public DataloggerFileAdapter Adapter { get; }
        public HostSession Session { get; }
        public TextView View => Session.View;
        /// <summary>
        /// The recorder registered in the constructor fills this list. Each call adds "portrait" or
        /// "free", in the order the app made the calls, so a test can check both which requests
        /// were made and how many.
        /// </summary>
        public List<string> Orientation { get; } = new List<string>();
        public Share Shared { get; } = new Share();

        /// <summary>
        /// The adapter is built and both services are registered before HostSession.Start runs the
        /// app factory. This way the app sees them while it starts.
        /// </summary>
        public AppHost(string text = Logger, TargetIdiom idiom = TargetIdiom.Phone)
        {
            Adapter = DataloggerFileAdapter.Parse(text);
            // DependencyService and the static controller on App are process-wide, so each new
            // host replaces the previous host's recorders. This is why the assembly turns off
            // parallel test runs.
            DependencyService.RegisterSingleton<IOrientationService>(new OrientationRecorder(Orientation));
            TorbeRen.App.SharedFileSharingController = Shared;
            Session = HostSession.Start(() => new TorbeRen.App(Adapter), typeof(AppHost).Assembly, idiom);
        }

        /// <summary>Waits until the screen shows the text, then returns the screen.</summary>
        public string WaitForScreen(string text, int seconds = 20)
        {
            // The loop settles the view before each read, then polls until the text appears or the
            // deadline passes. The do-while runs at least once, even when seconds is zero. On
            // timeout the failure message includes the last screen that was read.
            var screen = "";
            var until = DateTime.UtcNow.AddSeconds(seconds);
            do
            {
                View.Settle();
                screen = View.Screen();
                if (screen.Contains(text)) return screen;
            } while (DateTime.UtcNow < until);
            Assert.Fail($"\"{text}\" not shown:\n{screen}");
            return screen;
        }

        /// <summary>Waits for the scanned row of the logger and taps it.</summary>
        public void Connect(string name = "CC6537-123456")
        {
            // Scan results arrive asynchronously, so the row is waited for first. A tap on text
            // that isn't on screen returns false, and the assertion turns that into a failure.
            WaitForScreen(name);
            Assert.True(View.Tap(name));
            View.Settle();
        }

        /// <summary>Opens the menu and chooses its item.</summary>
        public void Menu(string item)
        {
            // Screen is called after the menu opens and before the tap, and its text is discarded.
            View.OpenMenu();
            View.Screen();
            Assert.True(View.Tap(item));
            View.Settle();
        }

        private class OrientationRecorder : IOrientationService
        {
            private readonly List<string> _asked;
            public OrientationRecorder(List<string> asked) { _asked = asked; }
            public void Portrait() => _asked.Add("portrait");
            public void FreeRotation() => _asked.Add("free");
        }

        public class Share : IShare
        {
            /// <summary>
            /// Each Share creates its own new temporary subdirectory. The report test checks that
            /// the shared PDF was written into it.
            /// </summary>
            public string PdfDirectory { get; } = Directory.CreateTempSubdirectory("TorbeRen-tests").FullName;
            public List<string> Opened { get; } = new List<string>();

            /// <summary>
            /// The path is recorded and the method completes at once, so the app's share step never
            /// waits on a picker.
            /// </summary>
            public Task OpenPdfInPickerAsync(string filePath)
            {
                Opened.Add(filePath);
                return Task.CompletedTask;
            }
        }
    }
}
