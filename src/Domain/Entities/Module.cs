using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// A part of the application that role permissions and user access are given for; a null
/// ParentId marks a top-level module.
/// </summary>
public class Module : BaseAuditableEntity
{
    public string Name { get; set; } = string.Empty;
    public Guid? ParentId { get; set; }
    public Module? Parent { get; set; }
}
