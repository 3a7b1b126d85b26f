/*
 * Join row linking one Entity to one EntityProvider, holding both key values, both required
 * navigations and the organization id.
 */
using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class EntityProviderLink : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public Guid EntityId { get; set; }
    public Entity Entity { get; set; } = null!;
    public Guid EntityProviderId { get; set; }
    public EntityProvider EntityProvider { get; set; } = null!;
}
