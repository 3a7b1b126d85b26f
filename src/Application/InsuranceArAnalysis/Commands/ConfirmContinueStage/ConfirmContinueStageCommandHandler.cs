/*
 * Records a user's confirmation to continue an AR analysis session past a paused pipeline stage.
 * The handler loads the session and turns a gate stage's Warning status back to Passed. It marks
 * the stage acknowledged on the session and on the stage's newest summary, then logs an event and
 * saves. Only after the save does it restart the pipeline in the background, which it does for
 * every stage except the pricing profile picker.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.ConfirmContinueStage;

/// <summary>
/// Returns NotFound when no session matches the id, and Success once the changes are saved.
/// </summary>
public class ConfirmContinueStageCommandHandler : IRequestHandler<ConfirmContinueStageCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly IArAnalysisPipelineResumer _pipelineResumer;
    private readonly IArSessionEventLogger _eventLogger;

    public ConfirmContinueStageCommandHandler(
        IApplicationDbContext context,
        IArAnalysisPipelineResumer pipelineResumer,
        IArSessionEventLogger eventLogger)
    {
        _context = context;
        _pipelineResumer = pipelineResumer;
        _eventLogger = eventLogger;
    }

    public async Task<Result> Handle(ConfirmContinueStageCommand request, CancellationToken cancellationToken)
    {
        // The session is loaded through the context, so the status and stage edits below are
        // written by the single SaveChangesAsync call.
        var session = await _context.ARAnalysisSessions
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);

        if (session == null)
        {
            return Result.NotFound();
        }

        // For gate steps the initial save is the pause (a Warning status), which is
        // acknowledged here, so the step's status is switched back to Passed before
        // the pipeline resumes.
        switch (request.Stage)
        {
            // Only a Warning becomes Passed; any other status is left as it is. Stages with no
            // case here, such as PricingProfilePicker or ManualOcrCategorization, skip this step
            // but are still acknowledged below.
            case ArAnalysisPipelineStage.PayerValidation:
                if (session.PayerValidationStatus == ArValidationStepStatus.Warning)
                {
                    session.PayerValidationStatus = ArValidationStepStatus.Passed;
                }
                break;

            case ArAnalysisPipelineStage.PlanValidation:
                if (session.PlanValidationStatus == ArValidationStepStatus.Warning)
                {
                    session.PlanValidationStatus = ArValidationStepStatus.Passed;
                }
                break;

            case ArAnalysisPipelineStage.ProviderParticipationValidation:
                if (session.ProviderParticipationValidationStatus == ArValidationStepStatus.Warning)
                {
                    session.ProviderParticipationValidationStatus = ArValidationStepStatus.Passed;
                }
                break;

            case ArAnalysisPipelineStage.FacilityParticipationValidation:
                if (session.FacilityParticipationValidationStatus == ArValidationStepStatus.Warning)
                {
                    session.FacilityParticipationValidationStatus = ArValidationStepStatus.Passed;
                }
                break;

            case ArAnalysisPipelineStage.ClaimCategorization:
                if (session.CategorizationStatus == ArValidationStepStatus.Warning)
                {
                    session.CategorizationStatus = ArValidationStepStatus.Passed;
                }
                break;

            case ArAnalysisPipelineStage.ValueCalculation:
                if (session.ValueCalculationStatus == ArValidationStepStatus.Warning)
                {
                    session.ValueCalculationStatus = ArValidationStepStatus.Passed;
                }
                break;

            case ArAnalysisPipelineStage.Underpayment:
                if (session.UnderpaymentStatus == ArValidationStepStatus.Warning)
                {
                    session.UnderpaymentStatus = ArValidationStepStatus.Passed;
                }
                break;

            case ArAnalysisPipelineStage.ContingencyRecovery:
                if (session.RecoveryCalculationStatus == ArValidationStepStatus.Warning)
                {
                    session.RecoveryCalculationStatus = ArValidationStepStatus.Passed;
                }
                break;
        }

        // Runs for every stage, including those the switch does not handle.
        StageAcknowledgmentHelper.Acknowledge(session, request.Stage);

        // A stage can have several summaries for one session; only the newest by CreatedAt is
        // used. With an earlier and a later summary, only the later one is stamped.
        var summary = await _context.ARAnalysisStageSummaries
            .Where(s => s.ARAnalysisSessionId == request.SessionId && s.Stage == request.Stage)
            .OrderByDescending(s => s.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);

        // An existing AcknowledgedAt is kept, so a repeated confirmation does not move it. A
        // missing summary is not an error.
        if (summary is not null && summary.AcknowledgedAt is null)
        {
            summary.AcknowledgedAt = DateTimeOffset.UtcNow;
        }

        // Confirming the pricing profile picker saves the acknowledgment but leaves the pipeline
        // stopped.
        var resumePipeline = request.Stage != ArAnalysisPipelineStage.PricingProfilePicker;

        // After manual OCR categorization the session is also set back to Processing, with
        // "Resuming" as its current stage text.
        if (request.Stage == ArAnalysisPipelineStage.ManualOcrCategorization)
        {
            session.SessionStatus = ArAnalysisSessionStatus.Processing;
            session.CurrentStage = "Resuming";
        }

        await _eventLogger.LogAsync(
            request.SessionId,
            ArSessionEventType.StageAcknowledged,
            stage: request.Stage.ToString(),
            cancellationToken: cancellationToken);

        // The save comes before the resume, so the acknowledged state is stored by the time the
        // background run starts.
        await _context.SaveChangesAsync(cancellationToken);

        if (resumePipeline)
        {
            // This call is not awaited, so the Success returned below does not reflect how the
            // resumed run goes.
            _pipelineResumer.RunInBackground(request.SessionId);
        }

        return Result.Success();
    }
}
