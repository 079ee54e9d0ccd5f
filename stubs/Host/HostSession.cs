/*
 * Starts a Xamarin.Forms app on the host stand-in: the platform, the dialogs, the app built on the
 * main thread, its start, and the text view of its pages.
 */
using System;
using System.Reflection;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Host
{
    public class HostSession
    {
        private HostSession(Application app, TextView view)
        {
            App = app;
            View = view;
        }

        /// <summary>The session started last.</summary>
        public static HostSession Current { get; private set; }

        public Application App { get; }

        public TextView View { get; }

        public HostDialogs Dialogs => View.Dialogs;

        /// <summary>
        /// Builds the app on the main thread, sends its start and shows its first page. The package
        /// version that AppInfo reports is the start program's own assembly version.
        /// </summary>
        public static HostSession Start(Func<Application> createApp, Assembly startProgram, TargetIdiom idiom = TargetIdiom.Phone)
        {
            HostPlatform.Init(idiom);
            AppInfo.PackageAssembly = startProgram;
            Current?.Dialogs.Detach();
            var dialogs = HostPlatform.MainThread.Invoke(() => new HostDialogs());
            UserDialogs.Sink = dialogs;
            var session = HostPlatform.MainThread.Invoke(() =>
            {
                var app = createApp();
                var view = new TextView(app, dialogs);
                HostPlatform.MainThread.AfterEach = view.SyncAppearing;
                app.SendStart();
                app.MainPage?.SendAppearing();
                if (app.MainPage is MasterDetailPage md) md.Master?.SendAppearing();
                view.SyncAppearing();
                return new HostSession(app, view);
            });
            Current = session;
            session.View.Settle();
            return session;
        }

        /// <summary>Runs the function on the main thread.</summary>
        public T Run<T>(Func<T> func) => HostPlatform.MainThread.Invoke(func);

        /// <summary>Waits, letting the app work, until the condition (checked on the main thread) holds.</summary>
        public bool WaitFor(Func<bool> condition, int timeoutSeconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (DateTime.UtcNow < until)
            {
                if (Run(condition)) return true;
                System.Threading.Thread.Sleep(50);
            }
            return Run(condition);
        }
    }
}
