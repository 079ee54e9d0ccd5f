/*
 * Stand-in for Acr.UserDialogs' UserDialogs.Instance. Every dialog goes to UserDialogs.Sink, which
 * a host sets to show the dialog and give the user's answer; the answer then runs the dialog's
 * callbacks as the real dialogs do. Without a host the default sink answers like a user who taps
 * OK: alerts are dismissed, confirms accepted, prompts accepted with their given text and action
 * sheets answered with their first option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Shows dialogs and returns the user's answers.
    /// </summary>
    public interface IUserDialogsSink
    {
        Task AlertAsync(AlertConfig config);
        Task<bool> ConfirmAsync(ConfirmConfig config);
        Task<PromptResult> PromptAsync(PromptConfig config);
        /// <summary>Returns the chosen option, or null (or config.Cancel) for cancel.</summary>
        Task<ActionSheetOption> ActionSheetAsync(ActionSheetConfig config);
        void LoadingChanged(string title, bool showing);
    }

    /// <summary>
    /// Answers every dialog with OK and keeps a text line for each one shown.
    /// </summary>
    public class DefaultUserDialogsSink : IUserDialogsSink
    {
        public List<string> Shown { get; } = new List<string>();

        public Task AlertAsync(AlertConfig config)
        {
            Record("Alert", config.Title, config.Message);
            return Task.CompletedTask;
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            Record("Confirm", config.Title, config.Message);
            return Task.FromResult(true);
        }

        public Task<PromptResult> PromptAsync(PromptConfig config)
        {
            Record("Prompt", config.Title, config.Message);
            return Task.FromResult(new PromptResult(true, config.Text));
        }

        public Task<ActionSheetOption> ActionSheetAsync(ActionSheetConfig config)
        {
            Record("ActionSheet", config.Title, string.Join(", ", config.Options.Select(o => o.Text)));
            return Task.FromResult(config.Options.FirstOrDefault() ?? config.Cancel);
        }

        public void LoadingChanged(string title, bool showing)
        {
        }

        private void Record(string kind, string title, string message)
        {
            lock (Shown)
            {
                Shown.Add(kind + ": " + title + " | " + message);
            }
        }
    }

    public class UserDialogs : IUserDialogs
    {
        private static IUserDialogs _instance;

        public static IUserDialogs Instance
        {
            get => _instance ?? (_instance = new UserDialogs());
            set => _instance = value;
        }

        /// <summary>
        /// Where dialogs are shown; a host replaces it.
        /// </summary>
        public static IUserDialogsSink Sink { get; set; } = new DefaultUserDialogsSink();

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            _ = AlertAsync(message, title, okText);
            return new Disposable();
        }

        public async Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            var config = new AlertConfig { Message = message, Title = title, OkText = okText ?? "OK" };
            await Sink.AlertAsync(config);
            config.OnAction?.Invoke();
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            return ConfirmAsync(new ConfirmConfig
            {
                Message = message,
                Title = title,
                OkText = okText ?? "OK",
                CancelText = cancelText ?? "Cancel"
            }, cancelToken);
        }

        public async Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            var result = await Sink.ConfirmAsync(config);
            config.OnAction?.Invoke(result);
            return result;
        }

        public IDisposable Prompt(PromptConfig config)
        {
            _ = PromptAsync(config);
            return new Disposable();
        }

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            _ = ActionSheetAsync(config);
            return new Disposable();
        }

        private static async Task PromptAsync(PromptConfig config)
        {
            var result = await Sink.PromptAsync(config);
            config.OnAction?.Invoke(result);
        }

        private static async Task ActionSheetAsync(ActionSheetConfig config)
        {
            var chosen = await Sink.ActionSheetAsync(config);
            (chosen ?? config.Cancel)?.Action?.Invoke();
        }

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var dialog = new ProgressDialog { Title = title };
            if (show)
            {
                dialog.Show();
            }
            return dialog;
        }

        private class ProgressDialog : IProgressDialog
        {
            public string Title { get; set; }
            public bool IsShowing { get; private set; }

            public void Show()
            {
                if (IsShowing) return;
                IsShowing = true;
                Sink.LoadingChanged(Title, true);
            }

            public void Hide()
            {
                if (!IsShowing) return;
                IsShowing = false;
                Sink.LoadingChanged(Title, false);
            }

            public void Dispose() => Hide();
        }

        /// <summary>
        /// Handle of a dialog already answered through the sink; disposing it does nothing.
        /// </summary>
        private class Disposable : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
