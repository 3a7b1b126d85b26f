/*
 * MediatR request describing a new entity location for the given entity ids; IsActive defaults to
 * true, and the reply is a Result wrapping a Guid.
 */
namespace MeldaLix.Application.EntityLocations.Commands.CreateEntityLocation;

using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;

public record CreateEntityLocationCommand(
    Guid[] EntityIds,
    string LocationName,
    LocationType LocationType,
    string PosCode,
    string PhysicalAddress,
    bool IsActive = true) : IRequest<Result<Guid>>;
