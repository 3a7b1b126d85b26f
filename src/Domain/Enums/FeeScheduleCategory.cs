namespace MeldaLix.Domain.Enums;

/// <summary>
/// The kind of a fee schedule: one of the Medicare payment systems (PFS, IPPS, OPPS, ASC), or a
/// UCR, MVA or WC schedule.
/// </summary>
public enum FeeScheduleCategory
{
    PFS = 1,
    IPPS = 2,
    OPPS = 3,
    ASC = 4,
    UCR = 5,
    MVA = 6,
    WC = 7
}
