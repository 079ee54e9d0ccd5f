/*
 * Stand-in for Acr.UserDialogs (the dialog configuration and result types): only the members
 * that the app and its libraries call.
 */
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public enum MaskType { None, Clear, Black, Gradient }

    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public Action OnAction { get; set; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
        public Action<bool> OnAction { get; set; }
    }

    /// <summary>
    /// The real PromptConfig also has input settings such as InputType and MaxLength; they are
    /// absent here, so a prompt takes any text.
    /// </summary>
    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Text { get; set; }
        public string Placeholder { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
        public bool IsCancellable { get; set; } = true;
        public Action<PromptResult> OnAction { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
        public string Value => Text;
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null, string itemIcon = null)
        {
            Text = text;
            Action = action;
            ItemIcon = itemIcon;
        }

        public string Text { get; set; }
        public Action Action { get; set; }
        public string ItemIcon { get; set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();
        public ActionSheetOption Cancel { get; set; }
        public ActionSheetOption Destructive { get; set; }

        public ActionSheetConfig Add(string text, Action action = null, string icon = null)
        {
            Options.Add(new ActionSheetOption(text, action, icon));
            return this;
        }

        public ActionSheetConfig SetCancel(string text = null, Action action = null, string icon = null)
        {
            Cancel = new ActionSheetOption(text ?? "Cancel", action, icon);
            return this;
        }
    }
}
