/*
 * Runs a session's pipeline as a detached background task. RunInBackground starts RunAsync on the
 * thread pool without the caller's execution context. RunAsync builds its own service scope,
 * resolves the session's organization and sets it as the tenant before running the pipeline. Any
 * error, whether returned or thrown, goes to RecordFailureAsync, which opens a second scope to
 * mark the session Failed.
 */
using System.Text.Json;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// Runs the pipeline on a scope of its own, with the session's organization as tenant, after the
/// request that queued it has returned. A run that fails marks the session Failed and logs why.
/// </summary>
public class ArAnalysisPipelineResumer : IArAnalysisPipelineResumer
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<ArAnalysisPipelineResumer> _logger;

    public ArAnalysisPipelineResumer(IServiceScopeFactory scopeFactory, ILogger<ArAnalysisPipelineResumer> logger)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    public void RunInBackground(Guid sessionId)
    {
        // The request's context (its user and HttpContext) must not flow into the run.
        using (ExecutionContext.SuppressFlow())
        {
            // The returned task is discarded, so RunAsync catches and logs its own exceptions;
            // context flow resumes when the using block ends.
            _ = Task.Run(() => RunAsync(sessionId));
        }
    }

    private async Task RunAsync(Guid sessionId)
    {
        // Stays null only on success; it is set from the resolver, the pipeline result or a caught
        // exception.
        string? error;
        try
        {
            using var scope = _scopeFactory.CreateScope();
            var services = scope.ServiceProvider;
            var organizationId = await services.GetRequiredService<IArAnalysisSessionOrganizationResolver>().GetOrganizationIdAsync(sessionId);
            if (organizationId == null)
            {
                error = "The organization of the session could not be resolved.";
            }
            else
            {
                services.GetRequiredService<ITenantContext>().CurrentOrganizationId = organizationId;
                // A result error such as a missing session also leads to a failure record, which
                // then finds no session and stops.
                error = (await services.GetRequiredService<IArAnalysisPipelineService>().RunAsync(sessionId)).Error;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AR pipeline run of session {SessionId} failed.", sessionId);
            error = ex.Message;
        }

        if (error != null)
            await RecordFailureAsync(sessionId, error);
    }

    private async Task RecordFailureAsync(Guid sessionId, string error)
    {
        try
        {
            using var scope = _scopeFactory.CreateScope();
            var services = scope.ServiceProvider;
            // This scope never has an organization set, so the tenant filter is switched off to
            // find the session.
            services.GetRequiredService<ITenantContext>().BypassTenantFilter = true;
            var context = services.GetRequiredService<IApplicationDbContext>();
            var session = await context.ARAnalysisSessions.FirstOrDefaultAsync(s => s.Id == sessionId);
            if (session == null)
                return;

            session.SessionStatus = ArAnalysisSessionStatus.Failed;
            await services.GetRequiredService<IArSessionEventLogger>().LogAsync(sessionId, ArSessionEventType.PipelineFailed,
                stage: session.CurrentStage, detailsJson: JsonSerializer.Serialize(new { error }));
            // No cancellation token reaches this method, so this save cannot be cancelled.
            await context.SaveChangesAsync(CancellationToken.None);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "The failure of the AR pipeline run of session {SessionId} could not be recorded.", sessionId);
        }
    }
}
