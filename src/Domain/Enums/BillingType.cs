namespace MeldaLix.Domain.Enums;

/// <summary>
/// The setting a fee schedule prices: services in a facility or outside one.
/// </summary>
public enum BillingType
{
    NonFacility = 1,
    Facility = 2
}
