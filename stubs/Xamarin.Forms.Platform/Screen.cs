// Stands in for the phone platform's root view and modal stack (the Android Platform that is
// Application.NavigationProxy.Inner, and its page renderers): shows MainPage or the top modal,
// sends Appearing to the page that comes on screen and Disappearing to the one that leaves, and
// prints each page that appears with the texts it shows.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Headless
{
    internal sealed class Screen : INavigation
    {
        readonly Application app;
        readonly MainLoop loop;
        readonly List<Page> modals = new();
        Page shown;

        public Screen(Application app, MainLoop loop)
        {
            this.app = app;
            this.loop = loop;
            app.NavigationProxy.Inner = this;
            app.PropertyChanged += OnAppPropertyChanged;
        }

        /// <summary>The page on screen: the top modal, or else MainPage.</summary>
        public Page Shown => shown;

        public void Detach()
        {
            app.PropertyChanged -= OnAppPropertyChanged;
            if (app.NavigationProxy.Inner == this)
                app.NavigationProxy.Inner = null;
            var old = shown;
            shown = null;
            modals.Clear();
            old?.SendDisappearing();
        }

        void OnAppPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Application.MainPage))
                return;
            // A new root replaces everything on screen, the modals too, as on a phone.
            OnMainThread(async () =>
            {
                modals.Clear();
                await Show();
                return true;
            });
        }

        /// <summary>
        /// Puts the top page on screen: the page leaving gets Disappearing now, the page coming gets
        /// Appearing on the next turn of the main loop (when a renderer would attach it), unless by
        /// then another page has replaced it. The task completes after that turn.
        /// </summary>
        public Task Show()
        {
            var top = modals.Count > 0 ? modals[^1] : app.MainPage;
            if (top == shown)
                return Task.CompletedTask;
            var old = shown;
            shown = top;
            old?.SendDisappearing();
            // A renderer now exists for the page: XF holds its DisplayAlert calls until then.
            if (top != null)
                top.IsPlatformEnabled = true;
            var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            loop.Post(() =>
            {
                try
                {
                    if (top != null && shown == top)
                    {
                        top.SendAppearing();
                        Platform.Print((modals.Contains(top) ? "[modal] " : "[page] ") + Describe(top));
                    }
                }
                finally
                {
                    done.SetResult();
                }
            });
            return done.Task;
        }

        public IReadOnlyList<Page> ModalStack => modals.ToList();

        public IReadOnlyList<Page> NavigationStack => Array.Empty<Page>();

        public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);

        public Task PushModalAsync(Page modal, bool animated) => OnMainThread(async () =>
        {
            modals.Add(modal);
            await Show();
            return true;
        });

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated) => OnMainThread(async () =>
        {
            if (modals.Count == 0)
                throw new InvalidOperationException("PopModalAsync: there is no modal page to pop.");
            var page = modals[^1];
            modals.RemoveAt(modals.Count - 1);
            await Show();
            return page;
        });

        // At once when on the main thread, else queued there.
        Task<T> OnMainThread<T>(Func<Task<T>> work) => loop.IsCurrent ? work() : Platform.InvokeAsync(work);

        // Page-stack navigation belongs to a NavigationPage; the platform root has none.
        static InvalidOperationException NoStack(string what) =>
            new InvalidOperationException($"{what} is not supported globally on this platform, please use a NavigationPage.");

        public Task PushAsync(Page page) => throw NoStack("PushAsync");
        public Task PushAsync(Page page, bool animated) => throw NoStack("PushAsync");
        public Task<Page> PopAsync() => throw NoStack("PopAsync");
        public Task<Page> PopAsync(bool animated) => throw NoStack("PopAsync");
        public Task PopToRootAsync() => throw NoStack("PopToRootAsync");
        public Task PopToRootAsync(bool animated) => throw NoStack("PopToRootAsync");
        public void InsertPageBefore(Page page, Page before) => throw NoStack("InsertPageBefore");
        public void RemovePage(Page page) => throw NoStack("RemovePage");

        /// <summary>One line: the page's type and title, then the visible texts: labels as they are,
        /// [buttons], {entries} (their placeholder in parentheses while empty).</summary>
        public static string Describe(Page page)
        {
            var texts = new List<string>();
            Collect(page, texts);
            const int most = 16;
            var title = string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"";
            var shownTexts = string.Join(" | ", texts.Take(most)) + (texts.Count > most ? " | ..." : "");
            return $"{page.GetType().Name}{title}: {shownTexts}";
        }

        static void Collect(Element element, List<string> texts)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case Label label:
                    Add(texts, label.Text ?? label.FormattedText?.ToString(), "{0}");
                    break;
                case Button button:
                    Add(texts, button.Text, "[{0}]");
                    break;
                case Entry entry:
                    AddInput(texts, entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "***" : entry.Text, entry.Placeholder);
                    break;
                case Editor editor:
                    AddInput(texts, editor.Text, editor.Placeholder);
                    break;
                case SearchBar search:
                    AddInput(texts, search.Text, search.Placeholder);
                    break;
            }
            foreach (var child in element.LogicalChildren)
                Collect(child, texts);
        }

        static void AddInput(List<string> texts, string text, string placeholder)
        {
            if (!string.IsNullOrEmpty(text))
                Add(texts, text, "{{{0}}}");
            else
                Add(texts, placeholder ?? "", "{{({0})}}");
        }

        static void Add(List<string> texts, string text, string format)
        {
            if (text == null)
                return;
            text = Regex.Replace(text, @"\s+", " ").Trim();
            if (text.Length > 40)
                text = text.Substring(0, 39) + "...";
            if (text.Length > 0 || format != "{0}")
                texts.Add(string.Format(format, text));
        }
    }
}
