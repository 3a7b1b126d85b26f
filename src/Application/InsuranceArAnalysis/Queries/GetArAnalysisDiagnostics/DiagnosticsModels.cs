/*
 * Three positional records hold diagnostic result rows; as records, they compare by value rather
 * than by reference.
 */
namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisDiagnostics;

public record CategoryBreakdownEntry(string Category, int Count, int Layer);
public record PriorityEntry(string Tier, decimal Amount);
public record ContingencyEntry(string AgeBand, decimal FeePct, decimal Amount);
