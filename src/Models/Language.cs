/*
 * Pairs a language name with its translated display name.
 */
namespace Galdelin.Valroren.Pro.Core.Models
{
    public class Language
    {
        public string Name { get; set; }
        public string TranslatedDisplayName { get; set; }
    }
}
