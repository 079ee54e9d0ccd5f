/*
 * Stand-in for Acr.UserDialogs' IUserDialogs and IProgressDialog: the members that the app and its
 * libraries call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// The real IProgressDialog also has PercentComplete, which is absent here.
    /// </summary>
    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    /// <summary>
    /// Toast, ShowLoading and other members of the real interface are absent here.
    /// </summary>
    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
        IDisposable Prompt(PromptConfig config);
        IDisposable ActionSheet(ActionSheetConfig config);
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
    }
}
