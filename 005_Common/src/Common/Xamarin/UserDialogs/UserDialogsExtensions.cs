/*
 * Runs a server request behind an optional full-screen loading dialog and turns any failure into
 * an alert instead of letting it reach the caller. A server error body is read and its messages
 * joined into the alert text, a network failure gets a fixed network message, and anything else
 * gets an unexpected-error message. Also builds a time zone action sheet from the shared time zone
 * list that reports the chosen index and text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.DeviceCloud.APIClient.Models;
using Common.Xamarin.TimeZone;
using DeviceCloud.Domain;
using Newtonsoft.Json;
using Refit;

namespace Common.Xamarin.UserDialogs
{
    public static class UserDialogsExtensions
    {
        /// <summary>
        /// Extension method to translate the error message from the server
        /// if it exists
        /// </summary>
        /// <param name="userDialogs">The dialog service</param>
        /// <param name="loadingIndicator">The indicator to use while loading</param>
        /// <param name="networkingFunc">The function to use to get the data and prepare it for the server</param>
        /// <returns></returns>
        public static async Task HandleRequestsAsync(this IUserDialogs userDialogs, RequestLoadingIndicator loadingIndicator, Func<Task> networkingFunc)
        {
            IProgressDialog progressDialog = null;
            try
            {
                if (loadingIndicator == RequestLoadingIndicator.FullScreen)
                {
                    // Only the full-screen option opens a dialog; for any other indicator
                    // progressDialog stays null, and the null-conditional disposals skip it.
                    progressDialog = userDialogs.Loading();
                }

                await networkingFunc();

                // On success the dialog closes here; on failure the catch closes it before the
                // alert appears.
                progressDialog?.Dispose();
            }
            catch (Exception ex)
            {
                string title = null;
                string message = null;

                if (ex is ApiException apiException)
                {
                    try
                    {
                        // Refit's ApiException carries the raw response body, which is read as an
                        // ApiError. Any exception while parsing or reading it is swallowed,
                        // leaving message null, so the unexpected-error text is shown instead.
                        var apiError = JsonConvert.DeserializeObject<ApiError>(apiException.Content);

                        title = CommonStringResources.GeneralErrorTitle;
                        var messageList = new List<string>();

                        if (!string.IsNullOrWhiteSpace(apiError.Error))
                        {
                            messageList.Add(apiError.Error);
                        }

                        if (!string.IsNullOrWhiteSpace(apiError.ErrorDescription))
                        {
                            messageList.Add(apiError.ErrorDescription);
                        }

                        if (apiError.ModelState != null)
                        {
                            // Each ModelState value is a list of messages; all of them are
                            // flattened in after Error and ErrorDescription, one per line.
                            messageList.AddRange(apiError.ModelState.Values.SelectMany(list => list));
                        }

                        message = string.Join(Environment.NewLine, messageList);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
                else if (ex is HttpRequestException)
                {
                    title = CommonStringResources.RequestError_Network_Title;
                    message = CommonStringResources.RequestError_Network_Message;
                }

                // This fallback also covers a parsed error body with no text at all, since joining
                // an empty list gives an empty message.
                if (string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(message))
                {
                    title = CommonStringResources.RequestError_Unexpected_Title;
                    message = CommonStringResources.RequestError_Unexpected_Message;
                }

                progressDialog?.Dispose();

                // The exception is not rethrown, so the awaiting caller carries on normally once
                // the alert is dismissed.
                await userDialogs.AlertAsync(message, title, CommonStringResources.Ok);
            }
        }

        public static void TimeZoneActionSheet(this IUserDialogs userDialogs, Action<int, string> onTimeZoneSelected)
        {
            var config = new ActionSheetConfig() { Title = "Select a Time Zone" };

            for (var i = 0; i < DeviceCloudTimeZone.TimeZones.Count; i++)
            {
                // A per-iteration copy, so each option's callback reports its own index rather
                // than the loop's final value.
                var capturedIndex = i;
                var timeZoneString = DeviceCloudTimeZone.TimeZones[i];

                config.Add(timeZoneString, () => onTimeZoneSelected(capturedIndex, timeZoneString));
            }

            config.SetCancel("Cancel");
            userDialogs.ActionSheet(config);
        }
    }
}
