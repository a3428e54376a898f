/*
 * Result of an email-address check: a validity flag and a description text.
 */
namespace Galdelin.Valroren.Pro.Core.Models
{
    public class ValidateEmailAddress
    {
        #region -- Public Properties --

        public bool IsValid { get; set; }

        public string Description { get; set; }

        #endregion
    }
}
