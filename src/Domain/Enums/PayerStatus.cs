namespace MeldaLix.Domain.Enums;

/// <summary>
/// Status of a payer, and of a plan, which uses the same values.
/// </summary>
public enum PayerStatus
{
    Active = 1,
    Inactive = 2
}
