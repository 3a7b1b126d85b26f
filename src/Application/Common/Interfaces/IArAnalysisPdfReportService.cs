using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Generates a downloadable PDF of the full analysis report for a session,
/// including pipeline steps, summaries, issue grids and final outputs.
/// </summary>
public interface IArAnalysisPdfReportService
{
    /// <summary>
    /// Build a complete PDF report for the given session. Returns the PDF bytes plus a suggested file name.
    /// </summary>
    Task<ArAnalysisFileResponse> ExportFullReportPdfAsync(Guid sessionId, CancellationToken cancellationToken = default);
}
