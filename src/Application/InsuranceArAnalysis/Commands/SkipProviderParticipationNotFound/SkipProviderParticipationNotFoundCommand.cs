using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SkipProviderParticipationNotFound;

public record SkipProviderParticipationNotFoundCommand(Guid SessionId) : IRequest<Result>;
