/*
 * MediatR command to confirm continuing one pipeline stage of a session, answered with an Ardalis
 * Result.
 */
using MeldaLix.Domain.Enums;
using MediatR;
using Ardalis.Result;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.ConfirmContinueStage;

public record ConfirmContinueStageCommand(
    Guid SessionId,
    ArAnalysisPipelineStage Stage
) : IRequest<Result>;
