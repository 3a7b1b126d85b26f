/*
 * Starts the analysis run for one session. It loads the session by id and accepts only a status
 * from which a run may begin. It then marks the two pre-run stages acknowledged, switches the
 * session to Processing with the stage label "Starting", and logs a pipeline-started event.
 * Finally it saves and passes the id to the background runner.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.StartArAnalysis;

public class StartArAnalysisCommandHandler : IRequestHandler<StartArAnalysisCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly IArAnalysisPipelineResumer _pipelineResumer;
    private readonly IArSessionEventLogger _eventLogger;

    public StartArAnalysisCommandHandler(IApplicationDbContext context, IArAnalysisPipelineResumer pipelineResumer, IArSessionEventLogger eventLogger)
    {
        _context = context;
        _pipelineResumer = pipelineResumer;
        _eventLogger = eventLogger;
    }

    public async Task<Result> Handle(StartArAnalysisCommand request, CancellationToken cancellationToken)
    {
        var session = await _context.ARAnalysisSessions
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);
        // An unknown id yields NotFound, which is kept separate from the Error returned for a
        // session in the wrong status.
        if (session == null)
            return Result.NotFound();

        // The run reads a validated intake; a failed run may be started again.
        if (session.SessionStatus is not (ArAnalysisSessionStatus.ValidationCompleted or ArAnalysisSessionStatus.PmUploaded or ArAnalysisSessionStatus.Failed))
            return Result.Error("The analysis can start once the intake file has passed validation.");

        // Starting moves past the two steps before the run.
        StageAcknowledgmentHelper.Acknowledge(session, ArAnalysisPipelineStage.ValidationResults);
        StageAcknowledgmentHelper.Acknowledge(session, ArAnalysisPipelineStage.PmSourceReports);
        // Processing is not among the start statuses checked above, so a second start request for
        // this session is rejected until its status changes again.
        session.SessionStatus = ArAnalysisSessionStatus.Processing;
        session.CurrentStage = "Starting";

        await _eventLogger.LogAsync(request.SessionId, ArSessionEventType.PipelineStarted, cancellationToken: cancellationToken);

        // Saved before the background run starts, which reads only the session id.
        await _context.SaveChangesAsync(cancellationToken);
        // RunInBackground is not awaited, so Success is returned as soon as that call returns.
        _pipelineResumer.RunInBackground(request.SessionId);
        return Result.Success();
    }
}
