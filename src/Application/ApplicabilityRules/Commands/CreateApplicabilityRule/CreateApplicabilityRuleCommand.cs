/*
 * Immutable MediatR request that carries the values for a new applicability rule; the handler that
 * receives it answers with a Guid.
 */
using System;
using MediatR;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.ApplicabilityRules.Commands.CreateApplicabilityRule;

/// <summary>
/// Eleven parameters have no default, so callers must pass them, though the two plan types may be
/// null; the other nine default to null, except IsActive, which defaults to true.
/// </summary>
public record CreateApplicabilityRuleCommand(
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
    ApplicabilityFeeScheduleApplied? FallbackFeeScheduleApplied = null,
    bool IsActive = true,
    string? State = null,
    string? PlaceOfService = null,
    Guid? PrimaryFeeScheduleId = null,
    string? Modifier = null,
    DateTime? EffectiveStartDate = null,
    DateTime? EffectiveEndDate = null,
    decimal? MultiplierPct = null
) : IRequest<Guid>;
