/*
 * Request to update one facility plan participation, sent through MediatR and answered with a
 * plain Result that carries no value.
 */
using MeldaLix.Domain.Enums;
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.FacilityPlanParticipations.Commands.UpdateFacilityPlanParticipation;

/// <summary>
/// Id selects the record to change; PlanId and both effective dates may be null.
/// </summary>
public record UpdateFacilityPlanParticipationCommand(
    Guid Id, Guid FacilityId, Guid PayerId, Guid? PlanId,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom, DateTime? EffectiveTo,
    ParticipationSource Source, bool IsActive
) : IRequest<Result>;
