/*
 * Requests deletion of one participation by Id; its response is a Result carrying no value.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.EntityPlanParticipations.Commands.DeleteEntityPlanParticipation;

public record DeleteEntityPlanParticipationCommand(Guid Id) : IRequest<Result>;
