/*
 * The app's start on the host stand-in: the stand-in BLE adapter over a datalogger file (the first
 * argument, else the shipped sample), new App(adapter), OnStart, then the text view on the console.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Host;
using nexus.protocols.ble;
using TorbeRen;
using TorbeRen.Interfaces;
using TorbeRen.Orientation;
using Xamarin.Forms;

namespace TorbeRen.Start
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var file = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "dataloggers.txt");
            var adapter = DataloggerFileAdapter.Load(file);
            DependencyService.RegisterSingleton<IOrientationService>(new OrientationRecorder());
            App.SharedFileSharingController = new ConsoleShare();
            var session = HostSession.Start(() => new App(adapter), typeof(Program).Assembly);
            session.View.RunConsole(Console.In, Console.Out);
        }
    }

    /// <summary>Reports what the app asked of the screen orientation.</summary>
    public class OrientationRecorder : IOrientationService
    {
        public void Portrait() => Console.WriteLine("[orientation] portrait");
        public void FreeRotation() => Console.WriteLine("[orientation] free rotation");
    }

    /// <summary>Writes reports to a folder under the temp directory; the picker reports the file it got.</summary>
    public class ConsoleShare : IShare
    {
        public string PdfDirectory { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "TorbeRen-reports")).FullName;

        public Task OpenPdfInPickerAsync(string filePath)
        {
            Console.WriteLine($"[share] {filePath}");
            return Task.CompletedTask;
        }
    }
}
