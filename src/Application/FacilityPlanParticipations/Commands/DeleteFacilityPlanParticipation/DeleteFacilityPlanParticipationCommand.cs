/*
 * MediatR request that names, by Id, the participation to delete; its handler returns a plain
 * Result.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.FacilityPlanParticipations.Commands.DeleteFacilityPlanParticipation;

public record DeleteFacilityPlanParticipationCommand(Guid Id) : IRequest<Result>;
