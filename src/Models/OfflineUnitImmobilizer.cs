/*
 * Pairs a unit id with an immobilizer on/off flag, using plain properties without change notices.
 */
namespace Galdelin.Valroren.Pro.Core.Models
{
    public class OfflineUnitImmobilizer
    {
        
        #region -- Public properties --

        public int UnitId { get; set; }
        public bool ImmobilizerState { get; set; }
    
        #endregion
    }
}
