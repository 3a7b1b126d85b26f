/*
 * MediatR request naming, by Guid, the entity to delete; answered with an Ardalis Result.
 */
namespace MeldaLix.Application.Entities.Commands.DeleteEntity;

public record DeleteEntityCommand(Guid Id) : MediatR.IRequest<Ardalis.Result.Result>;
