/*
 * A payer as the diagnostics configuration snapshot lists it; Aliases may be null.
 */
namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisDiagnostics;

public record DiagPayerDto(Guid Id, string PayerName, string? Aliases, string EntityType, string Status);
