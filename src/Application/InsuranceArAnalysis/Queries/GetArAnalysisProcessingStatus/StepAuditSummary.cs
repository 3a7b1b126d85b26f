/*
 * Row and item counts from a step's latest stage summary; each count is nullable, so a missing
 * figure stays distinct from zero.
 */
namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisProcessingStatus;

public record StepAuditSummary(
    int? RowsAnalyzed,
    int? RowsFlagged,
    int? RowsCorrected,
    int? RowsFinalized,
    int? ItemsNotFound,
    int? ItemsAdded,
    int? ItemsProcessed);
