using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.EntityPlanParticipations.Commands.UpdateEntityPlanParticipation;

/// <summary>
/// Updates an existing entity–[plan + payer] participation statement.
/// After the update, no other participation for the same (EntityId, PayerId, PlanId)
/// may have an overlapping effective date range — overlaps are rejected.
/// </summary>
public record UpdateEntityPlanParticipationCommand : IRequest<Ardalis.Result.Result>
{
    public Guid Id { get; init; }
    public Guid EntityId { get; init; }
    public Guid PayerId { get; init; }
    /// <summary>
    /// A null PlanId counts as its own key for overlap checks, separate from any specific plan
    /// under the same payer.
    /// </summary>
    public Guid? PlanId { get; init; }
    public ParticipationStatus ParticipationStatus { get; init; }
    /// <summary>
    /// A null bound is open-ended and overlaps every range on that side; for example, a null
    /// EffectiveFrom clashes with any period ending before EffectiveTo.
    /// </summary>
    public DateTime? EffectiveFrom { get; init; }
    public DateTime? EffectiveTo { get; init; }
    public ParticipationSource Source { get; init; }
    public bool IsActive { get; init; }
}
