/*
 * Immutable read model for one applicability rule, with audit fields inherited from
 * AuditableListItemDto. It sits in the list-query namespace, and the by-id query returns this same
 * record.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.ApplicabilityRules.Queries.GetApplicabilityRules;

public record ApplicabilityRuleDto(
    Guid Id,
    int SortOrder,
    string RuleSetName,
    string DisplayName,
    string ResponsiblePayerEntityType,
    string PrimaryPayerEntityType,
    PlanCategory? ResponsiblePlanType,
    PlanCategory? PrimaryPlanType,
    // General rule attributes
    ProviderParticipation ProviderParticipation,
    ApplicabilityPayerCategory PayerCategory,
    ApplicabilityFeeScheduleApplied FeeScheduleApplied,
    ApplicabilityFeeScheduleApplied? FallbackFeeScheduleApplied,
    MerCalculationScope MerCalculationScope,
    bool IsActive,
    string State,
    string PlaceOfService,
    Guid? PrimaryFeeScheduleId,
    string Modifier,
    DateTime? EffectiveStartDate,
    DateTime? EffectiveEndDate,
    decimal? MultiplierPct) : AuditableListItemDto;
