/*
 * Asks for the session log of one session, wrapped in a Result.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetSessionLog;

public record GetSessionLogQuery(Guid SessionId) : IRequest<Result<ArSessionLogResponseDto>>;
