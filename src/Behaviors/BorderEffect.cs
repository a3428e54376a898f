using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Behaviors
{
    /// <summary>
    /// Draws a border on a view through the platform effect registered as "Galdelin.BorderEffect".
    /// </summary>
    public class BorderEffect : RoutingEffect
    {
        public BorderEffect() : base("Galdelin.BorderEffect")
        {
        }
    }
}
