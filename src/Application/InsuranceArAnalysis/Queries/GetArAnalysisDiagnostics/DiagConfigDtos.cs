/*
 * Immutable records carry diagnostic configuration for the insurance AR analysis: applicability
 * rules with fee schedule and multiplier settings, providers, provider participations in payer
 * plans, and financial modifiers. They hold values only, with the value equality that records
 * provide.
 */
namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisDiagnostics
{
    // ─────────────────────────────────────────────────────────────────────────
    // Response DTOs
    // ─────────────────────────────────────────────────────────────────────────

    public record DiagApplicabilityRuleDto(
        Guid Id,
        int SortOrder,
        string RuleSetName,
        string? DisplayName,
        string PayerEntityType,
        string? PlanCategory,
        string ProviderParticipation,
        string PayerCategory,
        string FeeScheduleApplied,
        string MerCalculationScope,
        bool IsActive,
        string State,
        string Modifier,
        Guid? PrimaryFeeScheduleId,
        decimal? MultiplierPct);

    /// <summary>
    /// Npi and PrimarySpecialty are nullable, so a provider can be represented without them.
    /// </summary>
    public record DiagProviderDto(
        Guid Id,
        string EntityName,
        string ProviderName,
        string? Npi,
        string? PrimarySpecialty,
        bool IsActive);

    /// <summary>
    /// Identifies provider, plan and payer by name strings rather than by Id.
    /// </summary>
    public record DiagParticipationDto(
        Guid Id,
        string ProviderName,
        string PlanName,
        string PayerName,
        string ParticipationStatus,
        bool IsActive,
        string Source);

    /// <summary>
    /// Factor is decimal, so arithmetic with it stays in exact base-ten values.
    /// </summary>
    public record DiagFinancialModifierDto(
        string ModifierCode,
        decimal Factor,
        string? Description,
        bool IsActive);
}
