// Stands in for the phone platform's Device.PlatformServices (the Android platform's
// IPlatformServices): main thread, timers, ticker, named sizes and colours, hashes, HTTP streams,
// the app's storage folder, opening URIs and quitting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Headless
{
    /// <summary>
    /// Reports Android with a fixed Light theme, every named colour as Color.Default and fixed font
    /// sizes; opening a URI only prints it, and quitting only raises Platform.QuitRequested instead
    /// of closing the app.
    /// </summary>
    internal sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new();
        readonly MainLoop loop;

        public PlatformServices(MainLoop loop) => this.loop = loop;

        public bool IsInvokeRequired => !loop.IsCurrent;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(action);

        public Ticker CreateTicker() => new LoopTicker(loop);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            // Runs on the main loop: waits, calls back there, and goes on while the callback says so.
            var wait = interval < TimeSpan.FromMilliseconds(1) ? TimeSpan.FromMilliseconds(1) : interval;
            loop.Post(async () =>
            {
                try
                {
                    do await Task.Delay(wait);
                    while (callback());
                }
                catch (Exception e)
                {
                    Platform.ReportError(e);
                }
            });
        }

        /// <summary>The app's assemblies: those loaded, with the assemblies they reference.</summary>
        public Assembly[] GetAssemblies()
        {
            var found = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToList();
            var names = new HashSet<string>(found.Select(a => a.GetName().Name));
            for (int i = 0; i < found.Count; i++)
            {
                if (IsFramework(found[i].GetName().Name))
                    continue;
                foreach (var reference in found[i].GetReferencedAssemblies())
                {
                    if (IsFramework(reference.Name) || !names.Add(reference.Name))
                        continue;
                    try { found.Add(Assembly.Load(reference)); }
                    catch (Exception) { /* not shipped with the app */ }
                }
            }
            return found.ToArray();
        }

        static bool IsFramework(string name) =>
            name == "mscorlib" || name == "netstandard" || name.StartsWith("System", StringComparison.Ordinal)
            || name.StartsWith("Microsoft.", StringComparison.Ordinal) || name.StartsWith("xunit", StringComparison.Ordinal);

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(input ?? ""));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 12,
            NamedSize.Medium => 16,
            NamedSize.Large => 20,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Subtitle => 18,
            NamedSize.Title => 22,
            NamedSize.Header => 24,
            _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            try
            {
                var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                    return await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
                Platform.Print($"[platform] GET {uri}: {(int)response.StatusCode}");
            }
            catch (HttpRequestException e)
            {
                Platform.Print($"[platform] GET {uri}: {e.Message}");
            }
            return null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStore();

        public void OpenUriAction(Uri uri) => Platform.Print($"[open] {uri}");

        public void QuitApplication() => Platform.RequestQuit();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // No native control measures anything here: a line of text, or a 40x40 box.
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text;
            // No renderer measures the view: a Label, Button or Entry with text gets 8 units per
            // character, so "Save" gives 32 wide, anything else 40, with height always 40, both
            // capped by the constraints.
            double width = text == null ? 40 : 8 * Math.Max(1, text.Length);
            return new SizeRequest(new Size(Math.Min(width, widthConstraint), Math.Min(40, heightConstraint)));
        }
    }
}
