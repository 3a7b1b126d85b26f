/*
 * Severity levels and follow-up actions for dry-run issues; None means no action is needed.
 */
namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DryRunArAnalysis;

public enum DryRunIssueSeverity {
    Error,
    Warning,
    Info
}

public enum DryRunActionType {
    UpdateConfig,
    UploadCorrectedFile,
    None
}
