/*
 * Carries the new values for one participation record, picked by Id, as a MediatR request answered
 * by a payload-free Ardalis Result; plan and both dates may be null.
 */
using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.RenderingProviderPlanParticipations.Commands.UpdateRenderingProviderPlanParticipation;

public record UpdateRenderingProviderPlanParticipationCommand(
    Guid Id,
    Guid EntityProviderId,
    Guid PayerId,
    Guid? PlanId,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom,
    DateTime? EffectiveTo,
    ParticipationSource Source,
    bool IsActive) : IRequest<Result>;
