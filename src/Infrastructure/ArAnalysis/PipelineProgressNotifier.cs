using MeldaLix.Application.Common.Interfaces;
using Microsoft.Extensions.Logging;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// Writes stage changes to the log; clients follow a run through the processing status.
/// </summary>
public class PipelineProgressNotifier : IPipelineProgressNotifier
{
    private readonly ILogger<PipelineProgressNotifier> _logger;

    public PipelineProgressNotifier(ILogger<PipelineProgressNotifier> logger)
    {
        _logger = logger;
    }

    public Task NotifyStageChangedAsync(Guid sessionId, string stageName, string status, string? message = null, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("AR session {SessionId}: {Stage} {Status} {Message}", sessionId, stageName, status, message);
        return Task.CompletedTask;
    }
}
