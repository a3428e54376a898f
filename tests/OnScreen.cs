using System;
using System.Collections.Generic;
using System.Linq;
using Galdelin.Valroren.Pro.Core.Controls;
using Galdelin.Valroren.Pro.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Headless;

namespace Galdelin.Valroren.Pro.Tests
{
    /// <summary>
    /// What a page or view shows, read on the main thread (its views, the texts of its visible
    /// labels, the alerts it raised), and the taps on a button or a list row that Ui has no step
    /// for.
    /// </summary>
    public static class OnScreen
    {
        /// <summary>Reads on the main thread (at once when already there, e.g. in a WaitUntil condition).</summary>
        public static T Read<T>(Func<T> read) => Platform.IsMainThread ? read() : Ui.Get(read);

        /// <summary>The views under root of type T that match, in tree order.</summary>
        public static List<T> All<T>(Element root, Func<T, bool> match = null) where T : Element =>
            Read(() => Walk(root).OfType<T>().Where(v => match == null || match(v)).ToList());

        public static T First<T>(Element root, Func<T, bool> match = null) where T : Element =>
            All(root, match).First();

        /// <summary>The texts of the labels under root that are on screen (visible up to root).</summary>
        public static List<string> Texts(Element root) => Read(() =>
        {
            var texts = new List<string>();
            Collect(root, texts);
            return texts;
        });

        /// <summary>Taps a button as the renderer would: Clicked and its Command.</summary>
        public static void Click(Button button) => Ui.Run(() => ((IButtonController)button).SendClicked());

        /// <summary>
        /// Taps the row of the unit list (GroupedUnitsListView) under root that shows this unit or
        /// group name, as the renderer reports a tap: the row is selected, then ItemTapped.
        /// </summary>
        public static void TapRow(Element root, string name)
        {
            var list = First<GroupedUnitsListView>(root);
            Ui.Run(() =>
            {
                var items = ((IEnumerable<Unit>)list.ItemsSource).ToList();
                list.NotifyRowTapped(items.FindIndex(u => u.UnitName == name), null);
            });
        }

        /// <summary>Waits for an alert with this title, shown after the first `after` alerts.</summary>
        public static ShownAlert WaitForAlert(string title, int after = 0, int seconds = 10)
        {
            AppSession.WaitUntil(() => Platform.Alerts.Skip(after).Any(a => a.Title == title && a.Answer != null), seconds);
            return Platform.Alerts.Skip(after).First(a => a.Title == title);
        }

        static IEnumerable<Element> Walk(Element element)
        {
            yield return element;
            foreach (var child in element.LogicalChildren)
            {
                foreach (var item in Walk(child))
                {
                    yield return item;
                }
            }
        }

        static void Collect(Element element, List<string> texts)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }

            if (element is Label label && !string.IsNullOrEmpty(label.Text))
            {
                texts.Add(label.Text);
            }

            foreach (var child in element.LogicalChildren)
            {
                Collect(child, texts);
            }
        }
    }
}
