/*
 * MediatR request that holds a single session Guid and expects a valueless Result.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SkipFacilityParticipationNotFound;

public record SkipFacilityParticipationNotFoundCommand(Guid SessionId) : IRequest<Result>;
