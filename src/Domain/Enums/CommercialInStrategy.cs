namespace MeldaLix.Domain.Enums;

/// <summary>
/// How in-network commercial amounts are priced: a percent of Medicare, or an uploaded custom fee
/// schedule.
/// </summary>
public enum CommercialInStrategy
{
    MedicarePercent = 1,
    CustomFeeSchedule = 2
}
