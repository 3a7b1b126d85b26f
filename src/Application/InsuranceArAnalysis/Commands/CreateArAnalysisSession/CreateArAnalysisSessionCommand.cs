/*
 * Defines a MediatR request that creates an AR analysis session from an intake file stream,
 * answered with an Ardalis Result.
 */
using MediatR;
using Ardalis.Result;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.CreateArAnalysisSession;

public record CreateArAnalysisSessionCommand(
    string PracticeName,
    ArSourceType SourceType,
    Stream IntakeFileStream,
    string IntakeFileName) : IRequest<Result<CreateArAnalysisSessionResult>>;

/// <summary>
/// Pairs the new session's id with the intake validation outcome.
/// </summary>
public record CreateArAnalysisSessionResult(
    Guid SessionId,
    MeldaLix.Application.Common.Interfaces.ArIntakeValidationResult ValidationResult);
