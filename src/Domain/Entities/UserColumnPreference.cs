using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// A user's column visibility and order for one grid, as JSON.
/// </summary>
public class UserColumnPreference : BaseAuditableEntity
{
    public Guid UserId { get; set; }
    public string TableKey { get; set; } = string.Empty;
    public string PreferencesJson { get; set; } = string.Empty;
}
