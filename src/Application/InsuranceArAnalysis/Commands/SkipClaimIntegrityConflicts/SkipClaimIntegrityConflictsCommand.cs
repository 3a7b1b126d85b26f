/*
 * MediatR request naming a session by Guid; its handler answers with a plain Result.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SkipClaimIntegrityConflicts;

public record SkipClaimIntegrityConflictsCommand(Guid SessionId) : IRequest<Result>;
