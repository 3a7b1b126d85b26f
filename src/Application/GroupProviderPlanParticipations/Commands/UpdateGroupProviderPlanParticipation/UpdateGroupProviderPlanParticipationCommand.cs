/*
 * A MediatR request to update the participation found by Id; its handler replies with a Result
 * that carries no value.
 */
using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.GroupProviderPlanParticipations.Commands.UpdateGroupProviderPlanParticipation;

/// <summary>
/// Provider, plan and both effective dates are nullable, while the payer is always required.
/// </summary>
public record UpdateGroupProviderPlanParticipationCommand(
    Guid Id,
    Guid? EntityProviderId,
    Guid PayerId,
    Guid? PlanId,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom,
    DateTime? EffectiveTo,
    ParticipationSource Source,
    bool IsActive)
    : IRequest<Result>;
