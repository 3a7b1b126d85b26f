/*
 * MediatR request naming one participation by Id for deletion, answered by a plain Result.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.GroupProviderPlanParticipations.Commands.DeleteGroupProviderPlanParticipation;

public record DeleteGroupProviderPlanParticipationCommand(Guid Id) : IRequest<Result>;
