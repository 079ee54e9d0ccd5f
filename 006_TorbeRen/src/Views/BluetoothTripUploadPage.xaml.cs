/*
 * Drives the screen that follows a Bluetooth trip download and turns the result into a PDF report.
 * While the page is shown it listens to the view model's alert event and the communication
 * controller's trip events, and each handler updates the shared AlertBox on the main thread.
 * Communication errors are also collected in the view model's exception list, which report
 * generation passes to TripReportGenerator with the downloaded trip. The report buttons appear
 * only after a download ends without being canceled, and both run the same GenerateReport path.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using BridaRa.Helper;
using TorbeRen.ViewModels;
using TorbeRen.Services;
using TorbeRen.CustomControls;
using Common.Bluetooth.Xamarin.Controllers;
using System.IO;

namespace TorbeRen.Views
{
    public partial class BluetoothTripUploadPage : ContentPage
    {
        /// <summary>
        /// The as cast yields null when BindingContext holds another type, so every handler below
        /// depends on BindingContext holding this view model.
        /// </summary>
        private BluetoothTripUploadPageViewModel ViewModel => BindingContext as BluetoothTripUploadPageViewModel;

        public BluetoothTripUploadPage(BluetoothTripUploadPageViewModel vm)
        {
            this.WireViewModel(vm);

            try
            {
                InitializeComponent();
            }
            catch (Exception) { }

            NavigationPage.SetHasNavigationBar(this, true);

            // Assign Events
            NextButton.Clicked += (sender, e) => { GenerateReport(); };
            ToolbarReport.IconTapped += (icon) => { GenerateReport(); };
        }

        private void GenerateReport()
        {
            // The whole generation runs on the main thread because it changes controls, and the
            // async lambda lets the picker be awaited without blocking the caller.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Disabling both triggers first keeps a second tap from starting another
                    // generation while this one runs; both exit paths below enable them again and
                    // restore the toolbar icon.
                    NextButton.IsEnabled = false;
                    ToolbarReport.IsEnabled = false; ToolbarReport.IconUnicode = "\uf2f2";
                    AlertBox.AlertType = "Warning";
                    AlertBox.Title = "Generating Report";
                    AlertBox.Message = "The trip report is being generated, please standby...";


                    // The file name is the current local time as day, abbreviated month, year and
                    // 24-hour time, then the serial number; for serial ABC12 it ends in "
                    // ABC12.pdf" inside the controller's PDF directory.
                    string reportFilePath = Path.Combine(App.SharedFileSharingController.PdfDirectory, string.Format("{0:dd-MMM-yyyy HH:mm:ss} {1}.pdf", DateTime.Now, ViewModel.SerialNum));
                    // Generation runs synchronously, so the busy alert set above stays until it
                    // returns, and any exception jumps straight to the catch, which re-enables the
                    // buttons.
                    TripReportGenerator.GeneratePDFReport(ViewModel.CommunicationController.Trip, ViewModel.TripDownloadExceptions, ViewModel.CommunicationController, ViewModel.UserOptions, reportFilePath);

                    AlertBox.AlertType = "Info";
                    AlertBox.Title = "Report Completed";
                    AlertBox.Message = "The trip report is ready.";

                    // A failure inside the picker reaches the catch below. The buttons are
                    // re-enabled once the picker has opened.
                    await App.SharedFileSharingController.OpenPdfInPickerAsync(reportFilePath);

                    NextButton.IsEnabled = true;
                    ToolbarReport.IsEnabled = true; ToolbarReport.IconUnicode = "\uf02f";
                }
                catch (Exception ex)
                {
                    AlertBox.AlertType = "Error";
                    AlertBox.Title = "Report Error";
                    AlertBox.Message = "Unable to generate the trip report.";
                    NextButton.IsEnabled = true;
                    ToolbarReport.IsEnabled = true; ToolbarReport.IconUnicode = "\uf02f";

                    // Shows the raw exception text in a dialog; a null message becomes empty text.
                    App.SharedDialogs.Alert(ex.Message ?? "", "Report Error");
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Every subscription here has a matching removal in OnDisappearing, so showing the
            // page again does not attach a handler twice.
            ViewModel.AlertMessage += ViewModel_AlertMessage;
            ViewModel.CommunicationController.CommunicationError += CommunicationController_CommunicationError;
            ViewModel.CommunicationController.TripUploadStarted += CommunicationController_TripUploadStarted;
            ViewModel.CommunicationController.TripUploadedPacket += CommunicationController_TripUploadedPacket;
            ViewModel.CommunicationController.TripUploadCanceled += CommunicationController_TripUploadCanceled;
            ViewModel.CommunicationController.TripUploadEnded += CommunicationController_TripUploadEnded;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ViewModel.AlertMessage -= ViewModel_AlertMessage;
            ViewModel.CommunicationController.CommunicationError -= CommunicationController_CommunicationError;
            ViewModel.CommunicationController.TripUploadStarted -= CommunicationController_TripUploadStarted;
            ViewModel.CommunicationController.TripUploadedPacket -= CommunicationController_TripUploadedPacket;
            ViewModel.CommunicationController.TripUploadCanceled -= CommunicationController_TripUploadCanceled;
            ViewModel.CommunicationController.TripUploadEnded -= CommunicationController_TripUploadEnded;
        }

        private void ViewModel_AlertMessage(string title, string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                AlertBox.AlertType = "Info";
                AlertBox.Title = title;
                AlertBox.Message = message;
            });
        }

        private void CommunicationController_CommunicationError(string title, string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                AlertBox.AlertType = "Error";
                AlertBox.Title = title;
                AlertBox.Message = message;
            });

            // Unlike the alert update, this append runs at once on the raising thread; each entry
            // joins title and message, so "Timeout" and "No reply" give "Timeout - No reply", and
            // the list later feeds the report.
            ViewModel.TripDownloadExceptions.Add(title + " - " + message);
        }

        private void CommunicationController_TripUploadStarted()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                AlertBox.AlertType = "Info";
                AlertBox.Title = "Trip Download Started";
                AlertBox.Message = "Reading trip data from device: " + ViewModel.SelectedBlePeripheral.AddressAndName + ".";
            });
        }

        private void CommunicationController_TripUploadedPacket(int count)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                AlertBox.AlertType = "Info";
                AlertBox.Title = "Trip Downloading";
                // The packet count is shown exactly as the controller reports it.
                AlertBox.Message = string.Format("Reading trip data packet {0} from device: {1}.", count, ViewModel.SelectedBlePeripheral.AddressAndName);
            });
        }

        private void CommunicationController_TripUploadCanceled()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                AlertBox.AlertType = "Warning";
                AlertBox.Title = "Trip Download Canceled";
                AlertBox.Message = "Stopped reading trip data from device: " + ViewModel.SelectedBlePeripheral.AddressAndName + ".";
            });
        }

        private void CommunicationController_TripUploadEnded()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // A canceled download hides both report triggers and leaves the alert set by
                    // the cancel handler; otherwise the triggers appear and the alert shows
                    // whether upload errors were recorded.
                    if (ViewModel.CommunicationController.WasTripCanceled)
                    {
                        NextButton.IsVisible = false;
                        ToolbarReport.IsVisible = false;
                    }
                    else
                    {
                        NextButton.IsVisible = true;
                        ToolbarReport.IsVisible = true;

                        if (ViewModel.CommunicationController.HasTripUploadErrors)
                        {
                            AlertBox.AlertType = "Warning";
                            AlertBox.Title = "Trip Download Errors";
                            AlertBox.Message = "There were issues reading trip data from device: " + ViewModel.SelectedBlePeripheral.AddressAndName + ".";
                        }
                        else
                        {
                            AlertBox.AlertType = "Info";
                            AlertBox.Title = "Trip Download Successful";
                            AlertBox.Message = "Ready to generate a PDF report from the device: " + ViewModel.SelectedBlePeripheral.AddressAndName + ".";
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception while reading controller or peripheral state is shown in a
                    // dialog instead of escaping the main-thread callback.
                    App.SharedDialogs.Alert(ex.Message ?? "", "Trip Error");
                }
            });
        }
    }
}
