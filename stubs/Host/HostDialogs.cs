/*
 * Stand-in for the platform's dialogs: the Acr.UserDialogs stand-in's sink and Xamarin.Forms page
 * alerts and action sheets (sent through MessagingCenter) come here. Alerts are shown once and
 * dismissed; confirms, prompts and action sheets wait until the user answers one of their buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    /// <summary>
    /// Records every dialog as a text line and queues confirms, prompts, action sheets and page
    /// alerts with a cancel button until Answer picks one of their buttons by case-insensitive
    /// text; the chosen answer then completes the caller's task on the host main thread.
    /// </summary>
    public class HostDialogs : IUserDialogsSink
    {
        private readonly List<PendingDialog> _pending = new List<PendingDialog>();
        private readonly List<string> _shown = new List<string>();
        private readonly List<string> _unread = new List<string>();
        private string _loading;

        public HostDialogs()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                if (args.Cancel == null)
                {
                    Show("Alert", args.Title, args.Message);
                    // The alert's task ends at once, without waiting for a tap as a phone does
                    // before it is dismissed.
                    args.SetResult(true);
                }
                else
                {
                    Ask(args.Title, args.Message, new[] { args.Accept, args.Cancel }, answer => args.SetResult(answer == args.Accept));
                }
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
            {
                var buttons = new List<string>();
                if (args.Destruction != null) buttons.Add(args.Destruction);
                buttons.AddRange(args.Buttons ?? Enumerable.Empty<string>());
                if (args.Cancel != null) buttons.Add(args.Cancel);
                Ask(args.Title, "", buttons, answer => args.SetResult(answer));
            });
        }

        /// <summary>Stops taking page alerts (a later session's dialogs take them).</summary>
        public void Detach()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
        }

        /// <summary>Every dialog shown so far, one line each: "Kind: title | message".</summary>
        public IReadOnlyList<string> Shown
        {
            get { lock (_shown) return _shown.ToList(); }
        }

        /// <summary>Title of the loading dialog on screen, or null.</summary>
        public string Loading
        {
            get { lock (_shown) return _loading; }
        }

        public bool HasPending
        {
            get { lock (_pending) return _pending.Count > 0; }
        }

        /// <summary>Lines for dialogs not yet shown to the user, and the open question if any.</summary>
        public string TakeScreenText()
        {
            var lines = new List<string>();
            lock (_shown)
            {
                lines.AddRange(_unread.Select(s => "(dialog) " + s));
                _unread.Clear();
                if (_loading != null) lines.Add("(loading) " + _loading);
            }
            lock (_pending)
            {
                foreach (var p in _pending)
                {
                    lines.Add($"(question) {p.Title} | {p.Message} -> answer with: {string.Join(" / ", p.Buttons)}");
                }
            }
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>Answers the oldest open question with the button whose text matches.</summary>
        public bool Answer(string button)
        {
            PendingDialog dialog;
            lock (_pending)
            {
                dialog = _pending.FirstOrDefault();
                if (dialog == null) return false;
                var chosen = dialog.Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
                if (chosen == null) return false;
                _pending.Remove(dialog);
                button = chosen;
            }
            dialog.Complete(button);
            return true;
        }

        public Task AlertAsync(AlertConfig config)
        {
            Show("Alert", config.Title, config.Message);
            // Completes at once, unlike Acr.UserDialogs, whose alert task ends when the user
            // dismisses it.
            return Task.CompletedTask;
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            var result = new TaskCompletionSource<bool>();
            Ask(config.Title, config.Message, new[] { config.OkText, config.CancelText }, answer => result.SetResult(answer == config.OkText));
            return result.Task;
        }

        public Task<PromptResult> PromptAsync(PromptConfig config)
        {
            var result = new TaskCompletionSource<PromptResult>();
            Ask(config.Title, config.Message, new[] { config.OkText ?? "OK", config.CancelText ?? "Cancel" },
                answer => result.SetResult(new PromptResult(answer == (config.OkText ?? "OK"), config.Text)));
            return result.Task;
        }

        public Task<ActionSheetOption> ActionSheetAsync(ActionSheetConfig config)
        {
            var result = new TaskCompletionSource<ActionSheetOption>();
            var buttons = config.Options.Select(o => o.Text).ToList();
            if (config.Cancel != null) buttons.Add(config.Cancel.Text);
            Ask(config.Title, "", buttons, answer => result.SetResult(config.Options.FirstOrDefault(o => o.Text == answer) ?? config.Cancel));
            return result.Task;
        }

        public void LoadingChanged(string title, bool showing)
        {
            lock (_shown)
            {
                _loading = showing ? (title ?? "Loading...") : null;
            }
        }

        private void Show(string kind, string title, string message)
        {
            var line = $"{kind}: {title} | {message}";
            lock (_shown)
            {
                _shown.Add(line);
                _unread.Add(line);
            }
        }

        private void Ask(string title, string message, IEnumerable<string> buttons, Action<string> complete)
        {
            lock (_shown)
            {
                _shown.Add($"Question: {title} | {message}");
            }
            lock (_pending)
            {
                _pending.Add(new PendingDialog
                {
                    Title = title,
                    Message = message,
                    Buttons = buttons.Where(b => b != null).ToList(),
                    Complete = answer => HostPlatform.MainThread.BeginInvoke(() => complete(answer))
                });
            }
        }

        private class PendingDialog
        {
            public string Title;
            public string Message;
            public List<string> Buttons;
            public Action<string> Complete;
        }
    }
}
