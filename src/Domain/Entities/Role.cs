using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class Role : BaseAuditableEntity
{
    public string Name { get; set; } = string.Empty;

    /// <summary>Null for a role shared by every organization.</summary>
    public Guid? OrganizationId { get; set; }
}
