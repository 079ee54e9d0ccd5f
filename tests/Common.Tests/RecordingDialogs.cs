// Dialog sink for tests: records what each dialog showed and answers with preset choices.
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Common.Tests
{
    public class RecordingDialogs : IUserDialogsSink
    {
        /// <summary>
        /// Holds one entry per dialog call, in call order, such as "alert:Title", "confirm:Title",
        /// "loading" or "loaded".
        /// </summary>
        public List<string> Events { get; } = new List<string>();
        public List<AlertConfig> Alerts { get; } = new List<AlertConfig>();
        public bool ConfirmAnswer { get; set; } = true;
        /// <summary>
        /// Zero-based index into the options of the next action sheet; an index past the end
        /// throws.
        /// </summary>
        public int ActionSheetChoice { get; set; }

        /// <summary>
        /// Replaces the global UserDialogs sink, so the most recently installed recorder receives
        /// every dialog.
        /// </summary>
        public static RecordingDialogs Install()
        {
            var sink = new RecordingDialogs();
            UserDialogs.Sink = sink;
            return sink;
        }

        public Task AlertAsync(AlertConfig config)
        {
            Alerts.Add(config);
            Events.Add("alert:" + config.Title);
            return Task.CompletedTask;
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            Events.Add("confirm:" + config.Title);
            return Task.FromResult(ConfirmAnswer);
        }

        public Task<PromptResult> PromptAsync(PromptConfig config)
        {
            Events.Add("prompt:" + config.Title);
            // Answers OK and returns the prompt's preset text unchanged.
            return Task.FromResult(new PromptResult(true, config.Text));
        }

        public Task<ActionSheetOption> ActionSheetAsync(ActionSheetConfig config)
        {
            Events.Add("sheet:" + config.Title);
            return Task.FromResult(config.Options[ActionSheetChoice]);
        }

        public void LoadingChanged(string title, bool showing)
        {
            Events.Add(showing ? "loading" : "loaded");
        }
    }
}
