/*
 * Immutable MediatR request that bundles an Id with every field of an applicability rule and
 * produces no response value, since it implements the non-generic IRequest.
 */
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.ApplicabilityRules.Commands.UpdateApplicabilityRule;

/// <summary>
/// Only the last seven parameters default to null and may be omitted; the nullable plan types and
/// fallback fee schedule still must be passed explicitly, even as null.
/// </summary>
public record UpdateApplicabilityRuleCommand(
    Guid Id,
    int SortOrder,
    string RuleSetName,
    string DisplayName,

    string ResponsiblePayerEntityType,
    string PrimaryPayerEntityType,

    PlanCategory? ResponsiblePlanType,
    PlanCategory? PrimaryPlanType,

    ProviderParticipation ProviderParticipation,
    ApplicabilityPayerCategory PayerCategory,

    ApplicabilityFeeScheduleApplied FeeScheduleApplied,
    MerCalculationScope MerCalculationScope,
    ApplicabilityFeeScheduleApplied? FallbackFeeScheduleApplied,

    bool IsActive,

    string? State = null,
    string? PlaceOfService = null,
    Guid? PrimaryFeeScheduleId = null,
    string? Modifier = null,
    DateTime? EffectiveStartDate = null,
    DateTime? EffectiveEndDate = null,
    decimal? MultiplierPct = null
) : IRequest;
