/*
 * Read model for one facility plan participation, pairing its identifiers and settings with
 * display names and inheriting from AuditableDetailDto.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.FacilityPlanParticipations.Queries.GetFacilityPlanParticipationDetail;

/// <summary>
/// Every name field is a nullable string, kept beside the identifiers it describes.
/// </summary>
public record FacilityPlanParticipationDetailDto(
    Guid Id, Guid FacilityId, Guid? PlanId, Guid PayerId,
    string? PayerName, string? FacilityName, string? PlanName, string? PlanDisplayName,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom, DateTime? EffectiveTo,
    ParticipationSource Source, bool IsActive
) : AuditableDetailDto;
