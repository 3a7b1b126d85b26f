/*
 * Read model for one row of a participation list, pairing entity, payer and plan IDs with their
 * names, status and effective dates.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using System;

namespace MeldaLix.Application.EntityPlanParticipations.Queries.GetEntityPlanParticipations;

/// <summary>
/// PlanId and PlanName are nullable, but PlanDisplayName is declared non-nullable.
/// </summary>
public record EntityPlanParticipationListItemDto(
    Guid Id,
    Guid EntityId,
    Guid? PlanId,
    Guid PayerId,
    string PayerName,
    string EntityName,
    string? PlanName,
    string PlanDisplayName,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom,
    DateTime? EffectiveTo,
    ParticipationSource Source,
    bool IsActive
) : AuditableListItemDto;
