/*
 * A provider's participation status with one payer and optionally one plan. Unlike the entity and
 * facility variants it has no OrganizationId, and EntityProviderId is nullable.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

public class GroupProviderPlanParticipation : BaseAuditableEntity
{
    public Guid? EntityProviderId { get; set; }
    public EntityProvider? EntityProvider { get; set; }
    public Guid PayerId { get; set; }
    public Payer Payer { get; set; } = null!;
    public Guid? PlanId { get; set; }
    public Plan? Plan { get; set; }
    public ParticipationStatus ParticipationStatus { get; set; }
    public DateTime? EffectiveFrom { get; set; }
    public DateTime? EffectiveTo { get; set; }
    public ParticipationSource Source { get; set; }
    public bool IsActive { get; set; }
}
