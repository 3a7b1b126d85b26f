namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Queues AR pipeline execution in the background (e.g. after intake upload) so HTTP responses return without waiting.
/// </summary>
public interface IArAnalysisPipelineResumer
{
    /// <summary>
    /// Returns immediately without a task, so the caller gets no completion or failure signal and
    /// must read session state for the outcome.
    /// </summary>
    void RunInBackground(Guid sessionId);
}
