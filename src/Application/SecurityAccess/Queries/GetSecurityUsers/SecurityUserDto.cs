/*
 * A user row of the security screen: name, email, role and both two-factor flags.
 */
namespace MeldaLix.Application.SecurityAccess.Queries.GetSecurityUsers;

public record SecurityUserDto(
    Guid Id,
    string? UserName,
    string Email,
    string? RoleName,
    bool IsTwoFactorEnabled,
    bool IsAdmin2FaConfigured);
