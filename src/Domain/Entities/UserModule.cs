using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// A module a user has access to.
/// </summary>
public class UserModule : BaseAuditableEntity
{
    public Guid UserId { get; set; }
    public User User { get; set; } = null!;
    public Guid ModuleId { get; set; }
    public Module Module { get; set; } = null!;
}
