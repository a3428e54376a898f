// Stands in for the phone platform's alert, action-sheet and prompt dialogs (the renderer's
// subscriptions to Page.AlertSignalName, ActionSheetSignalName and PromptSignalName in
// MessagingCenter): each one is recorded and printed, and answered on the main loop with the
// button that Platform.AnswerAlert picks, or by default accept / the first button.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Headless
{
    /// <summary>A dialog the app showed: DisplayAlert, DisplayActionSheet or DisplayPromptAsync.</summary>
    public sealed class ShownAlert
    {
        internal ShownAlert(string kind, Page page, string title, string message, string accept, string cancel,
            string destruction, IEnumerable<string> buttons, string initialValue = null)
        {
            Kind = kind;
            Page = page;
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
            Destruction = destruction;
            Buttons = (buttons ?? Enumerable.Empty<string>()).ToList();
            InitialValue = initialValue;
        }

        /// <summary>"alert", "action sheet" or "prompt".</summary>
        public string Kind { get; }
        /// <summary>The page that asked.</summary>
        public Page Page { get; }
        public string Title { get; }
        public string Message { get; }
        /// <summary>Alert/prompt: the accept button (null for a one-button alert).</summary>
        public string Accept { get; }
        public string Cancel { get; }
        /// <summary>Action sheet: the destructive button, if any.</summary>
        public string Destruction { get; }
        /// <summary>Action sheet: the other buttons, in order.</summary>
        public IReadOnlyList<string> Buttons { get; }
        /// <summary>Prompt: the text the entry starts with.</summary>
        public string InitialValue { get; }
        /// <summary>The button pressed (a prompt: the text entered, or its Cancel); null while unanswered.</summary>
        public string Answer { get; internal set; }

        /// <summary>What a user who just agrees picks: accept (or the only button), the first
        /// action-sheet button, or the prompt's initial text.</summary>
        public string DefaultAnswer => Kind switch
        {
            "action sheet" => Buttons.FirstOrDefault(b => b != null) ?? Destruction ?? Cancel,
            "prompt" => InitialValue ?? "",
            _ => Accept ?? Cancel,
        };

        public override string ToString()
        {
            var choices = new[] { Accept }.Concat(Buttons).Concat(new[] { Destruction, Cancel }).Where(b => b != null);
            var message = string.IsNullOrEmpty(Message) ? "" : $" - {Message}";
            return $"[{Kind}] {Title}{message} [{string.Join(" | ", choices)}]" + (Answer == null ? "" : $" -> {Answer}");
        }
    }

    internal static class Dialogs
    {
        static readonly object subscriber = new();
        static readonly List<ShownAlert> shown = new();

        public static IReadOnlyList<ShownAlert> Shown
        {
            get { lock (shown) return shown.ToList(); }
        }

        public static void Clear()
        {
            lock (shown) shown.Clear();
        }

        public static void Subscribe(MainLoop loop)
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, a) =>
                Show(loop, new ShownAlert("alert", page, a.Title, a.Message, a.Accept, a.Cancel, null, null),
                    answer => a.SetResult(a.Accept != null && answer == a.Accept)));

            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, a) =>
                Show(loop, new ShownAlert("action sheet", page, a.Title, null, null, a.Cancel, a.Destruction, a.Buttons),
                    answer => a.SetResult(answer)));

            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (page, a) =>
                Show(loop, new ShownAlert("prompt", page, a.Title, a.Message, a.Accept, a.Cancel, null, null, a.InitialValue),
                    answer => a.SetResult(answer == a.Cancel ? null : answer)));
        }

        static void Show(MainLoop loop, ShownAlert alert, Action<string> reply)
        {
            lock (shown) shown.Add(alert);
            // The user answers after the dialog is up, on the main thread.
            loop.Post(() =>
            {
                string answer = null;
                try
                {
                    answer = Platform.AnswerAlert?.Invoke(alert);
                }
                catch (Exception e)
                {
                    Platform.ReportError(e);
                }
                alert.Answer = answer ?? alert.DefaultAnswer;
                Platform.Print(alert.ToString());
                reply(alert.Answer);
            });
        }
    }
}
