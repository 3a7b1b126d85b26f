using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.EntityPlanParticipations.Commands.UpdateEntityPlanParticipation;

/// <summary>
/// Id names the record to change; the plain Result returns status only, no data.
/// </summary>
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
