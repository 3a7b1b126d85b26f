namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisDiagnostics;

/// <summary>
/// The configuration a session's claims are priced with, as it stands when the snapshot is taken.
/// </summary>
public record DiagConfigSnapshot(
    IReadOnlyList<DiagPayerDto> Payers,
    IReadOnlyList<DiagPlanDto> Plans,
    IReadOnlyList<DiagFeeScheduleDto> FeeSchedules,
    IReadOnlyList<DiagApplicabilityRuleDto> ApplicabilityRules,
    IReadOnlyList<DiagProviderDto> Providers,
    IReadOnlyList<DiagParticipationDto> Participations,
    IReadOnlyList<DiagFinancialModifierDto> Modifiers,
    IReadOnlyList<DiagBundlingRuleDto> BundlingRules);
