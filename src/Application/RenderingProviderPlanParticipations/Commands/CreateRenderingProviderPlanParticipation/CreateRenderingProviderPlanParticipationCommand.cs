/*
 * Packages the input for creating a rendering provider plan participation as a MediatR request
 * whose handler answers with an Ardalis Result wrapping a Guid.
 */
using Ardalis.GuardClauses;
using Ardalis.Result;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.RenderingProviderPlanParticipations.Commands.CreateRenderingProviderPlanParticipation;

/// <summary>
/// PlanId and both effective dates are nullable and may be left unset, and IsActive becomes true
/// when the caller omits it.
/// </summary>
public record CreateRenderingProviderPlanParticipationCommand(
    Guid EntityProviderId,
    Guid PayerId,
    Guid? PlanId,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom,
    DateTime? EffectiveTo,
    ParticipationSource Source,
    bool IsActive = true
) : IRequest<Ardalis.Result.Result<Guid>>;
