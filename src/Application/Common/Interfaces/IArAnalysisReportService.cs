using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.Common.Interfaces;

public interface IArAnalysisReportService
{
    /// <summary>
    /// Builds the on-screen report model; the Excel export below covers only the overview and key
    /// results.
    /// </summary>
    Task<ArAnalysisReportDto> GetReportAsync(Guid sessionId, CancellationToken cancellationToken = default);
    /// <summary>Export session analysis report as Excel (overview + key results). Returns file content and suggested file name.</summary>
    Task<ArAnalysisFileResponse> ExportFullReportAsync(Guid sessionId, CancellationToken cancellationToken = default);
}
