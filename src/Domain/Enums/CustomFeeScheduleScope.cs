namespace MeldaLix.Domain.Enums;

/// <summary>
/// Which claims a custom fee schedule uploaded to a session prices: the in-network commercial
/// claims, or every claim.
/// </summary>
public enum CustomFeeScheduleScope
{
    CommercialIn = 1,
    AllClaims = 2
}
