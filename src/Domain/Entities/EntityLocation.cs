using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// A location of an organization, linked to any number of its entities.
/// </summary>
public class EntityLocation : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public string LocationName { get; set; } = string.Empty;
    public LocationType LocationType { get; set; }
    public string? PhysicalAddress { get; set; }
    public string? PosCode { get; set; }
    public bool IsActive { get; set; }

    public ICollection<EntityLocationLink> EntityLinks { get; set; } = new List<EntityLocationLink>();
}
