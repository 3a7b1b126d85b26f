namespace MeldaLix.Domain.Enums;

/// <summary>
/// Pending: invited or registered and not yet verified; only Active users can sign in.
/// </summary>
public enum UserStatus
{
    Pending = 0,
    Active = 1,
    Inactive = 2
}
