/*
 * Defines the MediatR request for creating a participation record; its response type is a Result
 * carrying a Guid.
 */
using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.EntityPlanParticipations.Commands.CreateEntityPlanParticipation;

/// <summary>
/// IsActive defaults to true when callers omit it.
/// </summary>
public record CreateEntityPlanParticipationCommand(
    Guid OrganizationId,
    Guid EntityId,
    Guid PayerId,
    Guid? PlanId,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom,
    DateTime? EffectiveTo,
    ParticipationSource Source,
    bool IsActive = true) : IRequest<Result<Guid>>;
