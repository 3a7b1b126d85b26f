/*
 * MediatR request naming one entity and one location to unlink; the reply is a plain Result.
 */
namespace MeldaLix.Application.EntityLocations.Commands.UnlinkEntityLocation;

using Ardalis.Result;
using MediatR;

public record UnlinkEntityLocationCommand(Guid EntityId, Guid EntityLocationId) : IRequest<Result>;
