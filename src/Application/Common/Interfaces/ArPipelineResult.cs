using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Where a pipeline run left its session: the session status and stage it stopped at (a pause, the
/// end, or nothing to do), and the error when it could not run.
/// </summary>
public record ArPipelineResult(Guid SessionId, ArAnalysisSessionStatus? SessionStatus, string? CurrentStage, string? Error = null)
{
    public bool Success => Error == null;
}
