/*
 * A facility of an organization that belongs to one Entity through the required EntityId, with
 * free-text type, optional address parts, an optional POS code and an active flag.
 */
using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class Facility : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string FacilityType { get; set; } = string.Empty;
    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    public string? ZipCode { get; set; }
    public Guid EntityId { get; set; }
    public Entity Entity { get; set; } = null!;
    public string? PosCode { get; set; }
    public bool IsActive { get; set; }
}
