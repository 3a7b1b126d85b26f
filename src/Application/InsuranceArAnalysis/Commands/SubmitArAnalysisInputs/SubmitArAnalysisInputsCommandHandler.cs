/*
 * Records the Commercial IN Medicare multiplier percentage that a paused run waits for, then
 * resumes the run. The handler checks the value and loads the session. It requires the
 * value-calculation step to be awaiting this percentage. It then stores the value, marks that step
 * Passed, and sets the session to Processing with the stage label "Resuming". Last, it logs the
 * value as JSON, saves, and passes the session id to the background runner.
 */
using System.Text.Json;
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SubmitArAnalysisInputs;

public class SubmitArAnalysisInputsCommandHandler : IRequestHandler<SubmitArAnalysisInputsCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly IArAnalysisPipelineResumer _pipelineResumer;
    private readonly IArSessionEventLogger _eventLogger;

    public SubmitArAnalysisInputsCommandHandler(
        IApplicationDbContext context,
        IArAnalysisPipelineResumer pipelineResumer,
        IArSessionEventLogger eventLogger)
    {
        _context = context;
        _pipelineResumer = pipelineResumer;
        _eventLogger = eventLogger;
    }

    public async Task<Result> Handle(SubmitArAnalysisInputsCommand request, CancellationToken cancellationToken)
    {
        // This check runs before any database read, so a value of 0 or below is rejected even for
        // an unknown session id.
        if (request.CommercialMedicareMultiplierPct <= 0)
            return Result.Error("Multiplier must be greater than 0.");

        var session = await _context.ARAnalysisSessions
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);
        if (session == null) return Result.NotFound();

        // Accepted only while the value stage waits for the percentage. A repeat submission after the
        // status becomes Passed is rejected.
        if (session.ValueCalculationStatus != ArValidationStepStatus.AwaitingMedicarePercentage)
            return Result.Error("Session is not awaiting Commercial IN Medicare % multiplier.");

        session.CommercialMedicareMultiplierPct = request.CommercialMedicareMultiplierPct;
        session.ValueCalculationStatus = ArValidationStepStatus.Passed;
        session.SessionStatus = ArAnalysisSessionStatus.Processing;
        session.CurrentStage = "Resuming";

        // For example, a multiplier of 120 gives the details text {"multiplierPct":120}.
        var details = JsonSerializer.Serialize(new { multiplierPct = request.CommercialMedicareMultiplierPct });
        await _eventLogger.LogAsync(request.SessionId, ArSessionEventType.InputsSubmitted, detailsJson: details, cancellationToken: cancellationToken);

        await _context.SaveChangesAsync(cancellationToken);
        _pipelineResumer.RunInBackground(request.SessionId);
        return Result.Success();
    }
}
