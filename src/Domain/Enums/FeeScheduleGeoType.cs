namespace MeldaLix.Domain.Enums;

/// <summary>
/// The geographic scope a fee schedule's amounts apply to.
/// </summary>
public enum FeeScheduleGeoType
{
    National = 1,
    State = 2,
    Locality = 3,
    Region = 4
}
