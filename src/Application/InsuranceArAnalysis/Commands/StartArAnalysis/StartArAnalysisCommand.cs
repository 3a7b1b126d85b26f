using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.StartArAnalysis;

/// <summary>
/// Starts the analysis run of a session whose intake passed validation; the run goes on in the
/// background and its progress is read from the processing status.
/// </summary>
public record StartArAnalysisCommand(Guid SessionId) : IRequest<Result>;
