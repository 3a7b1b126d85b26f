using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.EntityPlanParticipations.Commands.UpdateEntityPlanParticipation;

/// <summary>
/// Id names the record to change; the plain Result returns status only, no data.
/// After the update, no other participation for the same (EntityId, PayerId, PlanId)
/// may have an overlapping effective date range — overlaps are rejected.
/// </summary>
/// <param name="PlanId">
/// A null PlanId counts as its own key for overlap checks, separate from any specific plan
/// under the same payer.
/// </param>
/// <param name="EffectiveFrom">
/// A null bound is open-ended and overlaps every range on that side; for example, a null
/// EffectiveFrom clashes with any period ending before EffectiveTo.
/// </param>
public record UpdateEntityPlanParticipationCommand(
    Guid       Id,
    Guid       EntityId,
    Guid       PayerId,
    Guid?      PlanId,
    ParticipationStatus ParticipationStatus,
    DateTime?  EffectiveFrom,
    DateTime?  EffectiveTo,
    ParticipationSource Source,
    bool       IsActive) : IRequest<Result>;
