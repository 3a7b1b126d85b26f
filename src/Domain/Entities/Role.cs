using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class Role : BaseAuditableEntity
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }

    /// <summary>Null for a role shared by every organization.</summary>
    public Guid? OrganizationId { get; set; }

    public ICollection<RolePermission> RolePermissions { get; set; } = new List<RolePermission>();
}
