// Stand-in for Xamarin.Essentials.WebAuthenticatorResult: the parameters the sign-in flow handed
// back on the callback URL.
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public class WebAuthenticatorResult
    {
        public WebAuthenticatorResult()
        {
        }

        public WebAuthenticatorResult(IDictionary<string, string> properties)
        {
            foreach (var property in properties)
            {
                Properties[property.Key] = property.Value;
            }
        }

        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }
}
