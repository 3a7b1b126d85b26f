/*
 * Carries one row of a group provider plan participation list as an immutable positional record,
 * with the members of AuditableListItemDto added.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.GroupProviderPlanParticipations.Queries.GetGroupProviderPlanParticipations;

/// <summary>
/// PayerId is required, while EntityProviderId, PlanId and both effective dates are nullable and
/// may be absent.
/// </summary>
public record GroupProviderPlanParticipationListItemDto(
    Guid                 Id,
    Guid?                EntityProviderId,
    Guid?                PlanId,
    Guid                 PayerId,

    string               PayerName,
    string               ProviderName,
    string               PlanName,
    string               PlanDisplayName,

    ParticipationStatus  ParticipationStatus,
    DateTime?            EffectiveFrom,
    DateTime?            EffectiveTo,
    ParticipationSource  Source,
    bool                 IsActive) : AuditableListItemDto;
