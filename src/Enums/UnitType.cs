/*
 * Unit types with explicit values 1 to 11; no member has 0, so default(UnitType) matches no named
 * type.
 */
namespace Galdelin.Valroren.Pro.Core.Enums
{
    public enum UnitType
    {
        Personenauto = 1,
        Werkmaterieel = 2,
        Vaartuig = 3,
        Vliegtuig = 4,
        Strooiwagen = 5,
        Scooter = 6,
        Other = 7,
        Koelunit = 8,
        Tag = 9,
        Pompen = 10,
        Aggregaat = 11,
    }
}
