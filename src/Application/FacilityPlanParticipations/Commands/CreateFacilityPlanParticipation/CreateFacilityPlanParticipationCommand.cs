/*
 * MediatR request with the organization, facility, payer, optional plan, status, optional date
 * range and source for a new participation; its handler returns a Result holding a Guid.
 */
using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.FacilityPlanParticipations.Commands.CreateFacilityPlanParticipation;

public record CreateFacilityPlanParticipationCommand(
    Guid OrganizationId,
    Guid FacilityId,
    Guid PayerId,
    Guid? PlanId,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom,
    DateTime? EffectiveTo,
    ParticipationSource Source,
    bool IsActive = true
) : IRequest<Result<Guid>>;
