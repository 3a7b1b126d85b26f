/*
 * Immutable record types carry a fee schedule selection: the payer, plan, provider and service
 * attributes going in, the chosen schedule with its multipliers, and the outcome of a per-code fee
 * lookup.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// The last six parameters default to null, so callers can leave them off and pass only the eight
/// required values.
/// </summary>
public record FeeScheduleSelectionRequest(
    string? ResponsiblePayerEntityType,
    PlanCategory? ResponsiblePlanType,
    string? PrimaryPayerEntityType,
    PlanCategory? PrimaryPlanType,
    string? ProviderParticipation,
    string? ServiceState,
    string? BillingType,
    string? ServiceZip,
    int? Year = null,
    int? Quarter = null,
    string? PlaceOfService = null,
    string? Modifier = null,
    DateTime? ServiceDate = null,
    string? ClientClaimId = null);

public record FeeScheduleSelectionResult(
    Guid FeeScheduleId,
    string ScheduleCode,
    string Category,
    string State,
    string GeoCode,
    string BillingType,
    List<int> Years,
    List<int> Quarters,
    decimal MultiplierPct,
    string FallbackCategory,
    decimal? RuleMultiplierPct = null);

/// <summary>
/// Found travels with a nullable FeeAmount, so a miss can carry only a Message.
/// </summary>
public record CptFeeResult(
    bool Found,
    decimal? FeeAmount,
    string? FallbackCategory,
    string? Message,
    PctcIndicator? PctcIndicator = null,
    CptFeePercentiles? Percentiles = null,
    string? ActualFeeScheduleCode = null);
