namespace MeldaLix.Domain.Enums;

/// <summary>
/// The Medicare payment system a fee schedule belongs to.
/// </summary>
public enum FeeScheduleCategory
{
    PFS = 1,
    IPPS = 2,
    OPPS = 3,
    ASC = 4
}
