namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisDiagnostics;

/// <summary>
/// One recorded step of the value calculation: a claim (and line, where CptHcpcs is set), what was
/// decided and the amount it came to.
/// </summary>
public record DiagEntryDto(string ClientClaimId, string? CptHcpcs, string Step, string Message, decimal? Amount, DateTime RecordedAt);
