/*
 * Positional record carrying one bundling rule that pairs a primary and secondary CPT code.
 */
namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisDiagnostics;

public record DiagBundlingRuleDto(
    string PrimaryCptCode,
    string SecondaryCptCode,
    decimal ReductionFactor,
    string RuleType,
    bool IsActive);
