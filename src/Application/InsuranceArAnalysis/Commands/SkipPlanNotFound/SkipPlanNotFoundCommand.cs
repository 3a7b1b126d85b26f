using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SkipPlanNotFound;

public record SkipPlanNotFoundCommand(Guid SessionId) : IRequest<Result>;
