using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// One change a signed-in user made to a row, in the organization they acted for.
/// </summary>
public class GeneralAuditLog : BaseAuditableEntity
{
    public Guid? OrganizationId { get; set; }
    public string EntityName { get; set; } = string.Empty;
    public string EntityId { get; set; } = string.Empty;
    public string Action { get; set; } = string.Empty;
    public string Summary { get; set; } = string.Empty;
    public Guid? PerformedByUserId { get; set; }
    public User? PerformedByUser { get; set; }
    public DateTime PerformedAt { get; set; }
}
