using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Domain.Enums;
using Ardalis.Result;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SetFsApplicationMode;

/// <summary>
/// Stores the fee schedule application mode. The pipeline resumes only when value calculation is
/// waiting for this choice, so the mode can be changed at other times without restarting anything.
/// </summary>
public class SetFsApplicationModeCommandHandler : IRequestHandler<SetFsApplicationModeCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly IArAnalysisPipelineResumer _pipelineResumer;
    private readonly IArSessionEventLogger _eventLogger;
    private readonly ILogger<SetFsApplicationModeCommandHandler> _logger;

    public SetFsApplicationModeCommandHandler(
        IApplicationDbContext context,
        IArAnalysisPipelineResumer pipelineResumer,
        IArSessionEventLogger eventLogger,
        ILogger<SetFsApplicationModeCommandHandler> logger)
    {
        _context = context;
        _pipelineResumer = pipelineResumer;
        _eventLogger = eventLogger;
        _logger = logger;
    }

    public async Task<Result> Handle(SetFsApplicationModeCommand request, CancellationToken cancellationToken)
    {
        var session = await _context.ARAnalysisSessions
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);

        if (session == null)
            return Result.NotFound();

        session.FsApplicationMode = request.Mode;
        // The commercial-in strategy applies only to CustomFs; any other mode clears it, so a
        // strategy picked earlier does not carry over.
        session.CommercialInStrategy = request.Mode == Domain.Enums.FeeScheduleApplicationMode.CustomFs
            ? request.CommercialInStrategy
            : null;

        var metadata = System.Text.Json.JsonSerializer.Serialize(new { mode = session.FsApplicationMode.ToString(), commercialInStrategy = session.CommercialInStrategy?.ToString() });
        await _eventLogger.LogAsync(request.SessionId, ArSessionEventType.PipelineResumed, detailsJson: metadata, cancellationToken: cancellationToken);

        // The choice is saved before the resume is queued, so the background run reads the new
        // mode.
        await _context.SaveChangesAsync(cancellationToken);

        _logger.LogInformation("AR session {SessionId}: FsApplicationMode={Mode}, CommercialInStrategy={Strategy}",
            request.SessionId, request.Mode, session.CommercialInStrategy);

        // Anywhere else the stored mode takes effect only when the pipeline reaches value
        // calculation again.
        if (session.ValueCalculationStatus == ArValidationStepStatus.AwaitingFsModeSelection)
            _pipelineResumer.RunInBackground(request.SessionId);

        return Result.Success();
    }
}
