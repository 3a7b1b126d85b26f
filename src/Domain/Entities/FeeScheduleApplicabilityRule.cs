/*
 * Holds one row of a rule table that maps payer entity types, plan types, provider participation
 * and payer category, plus optional state, place of service, modifier and date window, to a fee
 * schedule applied, an optional fallback, a MER calculation scope and an optional multiplier. No
 * member here evaluates or orders the rules.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// Null State, PlaceOfService and Modifier match any value.
/// </summary>
public class FeeScheduleApplicabilityRule : BaseAuditableEntity
{
    /// <summary>
    /// Plain int, so an unset rule has 0.
    /// </summary>
    public int SortOrder { get; set; }
    public string RuleSetName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    /// <summary>
    /// Payer entity types are strings here, unlike Payer.EntityType, which is the PayerEntityType
    /// enum.
    /// </summary>
    public string ResponsiblePayerEntityType { get; set; } = string.Empty;
    public PlanCategory? ResponsiblePlanType { get; set; }
    public string PrimaryPayerEntityType { get; set; } = string.Empty;
    public PlanCategory? PrimaryPlanType { get; set; }
    public ProviderParticipation ProviderParticipation { get; set; }
    public ApplicabilityPayerCategory PayerCategory { get; set; }
    public ApplicabilityFeeScheduleApplied FeeScheduleApplied { get; set; }
    public ApplicabilityFeeScheduleApplied? FallbackFeeScheduleApplied { get; set; }
    public MerCalculationScope MerCalculationScope { get; set; }
    public bool IsActive { get; set; }
    public string? State { get; set; }
    public string? PlaceOfService { get; set; }
    /// <summary>
    /// Optional direct reference to one fee schedule by id; no navigation property is declared for
    /// it.
    /// </summary>
    public Guid? PrimaryFeeScheduleId { get; set; }
    public string? Modifier { get; set; }
    /// <summary>
    /// Optional DateTime window with no offset, unlike the DateTimeOffset timestamps on sessions.
    /// </summary>
    public DateTime? EffectiveStartDate { get; set; }
    public DateTime? EffectiveEndDate { get; set; }
    /// <summary>A fraction: 1.00 is 100%, 1.50 is 150%.</summary>
    public decimal? MultiplierPct { get; set; }
}
