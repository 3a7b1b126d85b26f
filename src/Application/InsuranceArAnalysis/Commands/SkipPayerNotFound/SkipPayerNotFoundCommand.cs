using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SkipPayerNotFound;

public record SkipPayerNotFoundCommand(Guid SessionId) : IRequest<Result>;
