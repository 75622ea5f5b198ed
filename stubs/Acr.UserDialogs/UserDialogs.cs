// Stand-in for Acr.UserDialogs: each dialog waits for an answer given through DeviceDialogs,
// which the device console (or a test) answers; the loading indicator is only recorded.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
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

    public interface IUserDialogs
    {
        void ShowLoading(string title = null);
        void HideLoading();
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", CancellationToken? cancelToken = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new DeviceUserDialogs();
    }

    /// <summary>
    /// One open dialog: what it asks and the answer it waits for.
    /// </summary>
    public class DeviceDialog
    {
        private readonly TaskCompletionSource<string> _answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

        public DeviceDialog(string kind, string title, string message)
        {
            Kind = kind;
            Title = title;
            Message = message;
        }

        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public Task<string> Answer => _answer.Task;

        public void SetAnswer(string text) => _answer.TrySetResult(text);
    }

    /// <summary>
    /// The dialogs the device shows, oldest first, and the loading indicator.
    /// </summary>
    public static class DeviceDialogs
    {
        private static readonly System.Collections.Generic.List<DeviceDialog> Open = new System.Collections.Generic.List<DeviceDialog>();

        public static bool IsLoading { get; private set; }

        public static DeviceDialog Current
        {
            get { lock (Open) return Open.Count > 0 ? Open[0] : null; }
        }

        public static void SetLoading(bool isLoading) => IsLoading = isLoading;

        public static async Task<string> Ask(string kind, string title, string message)
        {
            var dialog = new DeviceDialog(kind, title, message);
            lock (Open) Open.Add(dialog);
            try
            {
                return await dialog.Answer;
            }
            finally
            {
                lock (Open) Open.Remove(dialog);
            }
        }

        /// <summary>
        /// Answers the oldest open dialog; false when none is open.
        /// </summary>
        public static bool Answer(string text)
        {
            var dialog = Current;
            dialog?.SetAnswer(text);
            return dialog != null;
        }

        public static bool IsYes(string answer) =>
            string.Equals(answer, "yes", StringComparison.OrdinalIgnoreCase) || string.Equals(answer, "ok", StringComparison.OrdinalIgnoreCase);
    }

    internal class DeviceUserDialogs : IUserDialogs
    {
        /// <summary>
        /// Acr.UserDialogs shows a loading overlay with the title, but this stub only sets
        /// DeviceDialogs.IsLoading and ignores the title.
        /// </summary>
        public void ShowLoading(string title = null) => DeviceDialogs.SetLoading(true);

        public void HideLoading() => DeviceDialogs.SetLoading(false);

        /// <summary>
        /// This stub ignores the button captions and the cancellation token, which Acr.UserDialogs
        /// uses. The result is true only for an answer of "yes" or "ok" in any case.
        /// </summary>
        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null) =>
            DeviceDialogs.IsYes(await DeviceDialogs.Ask("confirm", title, message));

        /// <summary>
        /// Only the answer "cancel", in any case, counts as cancelling here. The placeholder,
        /// captions and token are ignored.
        /// </summary>
        public async Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", CancellationToken? cancelToken = null)
        {
            var answer = await DeviceDialogs.Ask("prompt", title, message);
            var cancelled = string.Equals(answer, "cancel", StringComparison.OrdinalIgnoreCase);
            return new PromptResult(!cancelled, cancelled ? null : answer);
        }
    }
}
