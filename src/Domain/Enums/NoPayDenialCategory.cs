namespace MeldaLix.Domain.Enums;

/// <summary>
/// The payment state of a service line, or of a claim (Mixed when its lines differ), as the
/// no-pay/denial step reads it from the payment, adjustment, write-off, balance and patient
/// responsibility amounts. None is a claim or line not yet read.
/// </summary>
public enum NoPayDenialCategory
{
    None = 0,
    Unpaid = 1,
    DeniedAdjustedOff = 2,
    DeniedPR = 3,
    DeniedWriteOff = 4,
    Finalized = 5,
    PartiallyPaid = 6,
    Mixed = 7
}
