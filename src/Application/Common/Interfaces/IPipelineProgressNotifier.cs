namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Notifies clients of insurance AR pipeline stage progress.
/// </summary>
public interface IPipelineProgressNotifier {
    /// <summary>Notify that a pipeline stage changed.</summary>
    Task NotifyStageChangedAsync(Guid sessionId, string stageName, string status, string? message = null, CancellationToken cancellationToken = default);
}
