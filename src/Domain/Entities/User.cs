/*
 * A user account: sign-in identity, hashed password, status, optional organization and role,
 * two-factor settings and access timestamps, plus the tokens and modules tied to the user. RoleId
 * and RoleEntity link the role record, while Role holds text apart from that link. OrganizationId
 * and RoleId are both nullable, so a user can exist with neither.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

public class User : BaseAuditableEntity
{
    public string? UserName { get; set; }
    public string Email { get; set; } = string.Empty;
    public string HashedPassword { get; set; } = string.Empty;
    public string? Phone { get; set; }
    public UserStatus Status { get; set; }

    public Guid? OrganizationId { get; set; }
    public Organization? Organization { get; set; }

    public Guid? RoleId { get; set; }
    public Role? RoleEntity { get; set; }

    /// <summary>The role's name as it was when the role was assigned.</summary>
    public string? Role { get; set; }

    public bool IsTwoFactorEnabled { get; set; }
    public bool IsAdmin2FaConfigured { get; set; }
    public string? AuthenticatorKey { get; set; }
    public DateTime? MfaEnrolledAt { get; set; }
    public DateTime? LastMfaVerifiedAt { get; set; }

    public DateTime? LastAccessAt { get; set; }

    public ICollection<Token> Tokens { get; set; } = new List<Token>();
    public ICollection<UserModule> UserModules { get; set; } = new List<UserModule>();
}
