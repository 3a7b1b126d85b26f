using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisProcessingStatus;

/// <summary>
/// One step of the processing status: its state, a hint for the user, the count it shows, whether
/// the user acknowledged it and the row counts of its latest stage summary.
/// </summary>
public record ArAnalysisProcessingStatusStep(
    string Name,
    ArValidationStepStatus Status,
    string? Message,
    int? Count,
    bool IsAcknowledged,
    StepAuditSummary? AuditSummary);
