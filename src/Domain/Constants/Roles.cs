namespace MeldaLix.Domain.Constants;

/// <summary>
/// The role names that [Authorize] attributes name; seeded at start.
/// </summary>
public abstract class Roles
{
    public const string SuperAdmin = nameof(SuperAdmin);
    public const string Admin = nameof(Admin);
    public const string User = nameof(User);
}
