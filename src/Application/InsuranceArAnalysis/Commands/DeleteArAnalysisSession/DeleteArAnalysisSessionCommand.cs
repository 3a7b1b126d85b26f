/*
 * MediatR request to delete a session by id, answered with a Result that carries no value.
 */
using MediatR;
using Ardalis.Result;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.DeleteArAnalysisSession;

public record DeleteArAnalysisSessionCommand(Guid Id) : IRequest<Result>;
