namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Central orchestration service for the AR Insurance Analysis pipeline.
/// Builds final claims only (no intermediate DB tables). Runs: intake → stages 1–3 → MER/underpayment → outputs (Payment Posting, Claim Integrity CSVs; optional Priority Report).
/// </summary>
public interface IArAnalysisPipelineService
{
    /// <summary>
    /// Run the full pipeline for a session.
    /// </summary>
    Task<ArPipelineResult> RunAsync(Guid sessionId, CancellationToken cancellationToken = default);
}
