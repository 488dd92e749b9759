/*
 * Unit ship types; NONE is 0, matching an uninitialized value.
 */
namespace PlusDomain;

public enum UnitShipTypeID
{
    NONE = 0,
    CLIENT = 1,
    LOCATION = 2,
    MANUFACTURING = 3
}
