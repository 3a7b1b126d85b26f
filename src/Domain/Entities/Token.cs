using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// A single-use secret handed to a user: refresh token, e-mailed link or code, reset passkey.
/// </summary>
public class Token : BaseAuditableEntity
{
    public Guid UserId { get; set; }
    public User User { get; set; } = null!;
    public TokenType Type { get; set; }
    public string Value { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
    public DateTime? UsedAt { get; set; }

    public bool IsValid(DateTime now) => UsedAt == null && ExpiresAt > now;
}
