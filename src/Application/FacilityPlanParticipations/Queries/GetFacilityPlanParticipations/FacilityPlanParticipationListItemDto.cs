/*
 * Immutable record holding one facility-plan participation row for list results, with payer,
 * facility and plan names alongside their ids and inherited audit fields.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.FacilityPlanParticipations.Queries.GetFacilityPlanParticipations;

/// <summary>
/// PlanId and both effective dates are nullable, while PlanName is not.
/// </summary>
public record FacilityPlanParticipationListItemDto(
    Guid Id,
    Guid FacilityId,
    Guid? PlanId,
    Guid PayerId,
    string PayerName,
    string FacilityName,
    string PlanName,
    string? PlanDisplayName,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom,
    DateTime? EffectiveTo,
    ParticipationSource Source,
    bool IsActive) : AuditableListItemDto;
