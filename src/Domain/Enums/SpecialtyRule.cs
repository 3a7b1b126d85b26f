namespace MeldaLix.Domain.Enums;

/// <summary>
/// How a credential governs a provider's primary specialty: chosen and required, fixed by the
/// credential, or chosen and optional.
/// </summary>
public enum SpecialtyRule
{
    Required = 1,
    Locked = 2,
    Optional = 3
}
