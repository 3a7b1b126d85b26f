namespace MeldaLix.Domain.Enums;

/// <summary>
/// How a fee schedule gets its amounts: from its own lines, from an adopted schedule, or from
/// an adopted schedule times the multiplier.
/// </summary>
public enum CalculationModel
{
    Standard = 1,
    Adopt = 2,
    Multiply = 3
}
