/*
 * Bundles a session's processing progress into one immutable value: step list, status texts,
 * current position and resolution summary.
 */
namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisProcessingStatus;

/// <summary>
/// Positional record, so instances compare by value; only the current-step name, next-step name and
/// current-step index may be null.
/// </summary>
public record ArAnalysisProcessingStatusDto(
    IReadOnlyList<ArAnalysisProcessingStatusStep> Steps,
    string SessionStatus,
    string CurrentStage,
    string OverallMessage,
    string? CurrentStepName,
    string? NextStepName,
    int? CurrentStepIndex,
    int TotalStepCount,
    MeldaLix.Application.Common.Models.ResolutionSummaryDto ResolutionSummary);
