/*
 * MediatR request with the data for a new participation, answered by a Result carrying a Guid;
 * IsActive defaults to true.
 */
using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.GroupProviderPlanParticipations.Commands.CreateGroupProviderPlanParticipation;

public record CreateGroupProviderPlanParticipationCommand(
    Guid? EntityProviderId,
    Guid PayerId,
    Guid? PlanId,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom,
    DateTime? EffectiveTo,
    ParticipationSource Source,
    bool IsActive = true
) : IRequest<Result<Guid>>;
