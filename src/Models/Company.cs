/*
 * Data holder for a company name, contact details and two URL strings; its setters never call
 * RaisePropertyChanged, so edits raise no change events.
 */
namespace Galdelin.Valroren.Pro.Core.Models
{
    public class Company : BaseModel
    {
        public string Name { get; set; }

        public string Address { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public string Website { get; set; }

        public string TandCUrl { get; set; }

        public string PrivacyStatementUrl { get; set; }
    }
}
