/*
 * MediatR request pairing one entity with several location ids; the reply is a Result carrying an
 * int.
 */
namespace MeldaLix.Application.EntityLocations.Commands.LinkEntityLocations;

using Ardalis.Result;
using MediatR;

public record LinkEntityLocationsCommand(Guid EntityId, Guid[] EntityLocationIds) : IRequest<Result<int>>;
