/*
 * Pairs one Vehicle with one Equipment record; both start null.
 */
namespace Galdelin.Valroren.Pro.Core.Models
{
    public class Dashboard : BaseModel
    {
        public Vehicle Vehicle { get; set; }

        public Equipment Equipment { get; set; }
    }
}
