/*
 * Join row linking one Entity to one EntityLocation, holding both key values, both required
 * navigations and the organization id.
 */
using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class EntityLocationLink : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public Guid EntityId { get; set; }
    public Entity Entity { get; set; } = null!;
    public Guid EntityLocationId { get; set; }
    public EntityLocation EntityLocation { get; set; } = null!;
}
