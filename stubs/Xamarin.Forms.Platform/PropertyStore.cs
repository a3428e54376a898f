// Stands in for the platform's store of Application.Properties (the IDeserializer the Android and
// iOS renderers register, which writes them to a file in the app's storage): kept in memory for
// the life of the process, so a restarted App reads back what the last one saved.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Headless
{
    internal sealed class PropertyStore : IDeserializer
    {
        static readonly object gate = new();
        static Dictionary<string, object> saved = new();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            lock (gate) return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(saved));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (gate) saved = new Dictionary<string, object>(properties);
            return Task.CompletedTask;
        }

        public static void Clear()
        {
            lock (gate) saved = new Dictionary<string, object>();
        }
    }
}
