using MeldaLix.Application.InsuranceArAnalysis.Queries.DryRunArAnalysis;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Runs the read-only AR Analysis dry run for a session (see DryRunArAnalysisQuery).
/// Executed in-process by the TLR dry-run endpoint and offloaded to the AR Analysis API over HTTP.
/// </summary>
public interface IArDryRunService
{
    /// <summary>
    /// Performs analysis without persisting results, so it can run in-process or on a separate API
    /// host and return the same result type.
    /// </summary>
    Task<DryRunArAnalysisResult> RunDryAnalysisAsync(Guid sessionId, CancellationToken cancellationToken = default);
}
