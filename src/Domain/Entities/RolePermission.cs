using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// What a role may do in one module, and how far it sees: Team, Individual or Organization.
/// </summary>
public class RolePermission : BaseAuditableEntity
{
    public Guid RoleId { get; set; }
    public Role Role { get; set; } = null!;
    public Guid ModuleId { get; set; }
    public Module Module { get; set; } = null!;
    public bool CanView { get; set; }
    public bool CanCreate { get; set; }
    public bool CanUpdate { get; set; }
    public bool CanDelete { get; set; }
    public string VisibilityLevel { get; set; } = string.Empty;
}
