/*
 * A MediatR request that identifies a location by Id and carries its linked entity ids and field
 * values; its handler returns a Result with no payload.
 */
using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.EntityLocations.Commands.UpdateEntityLocation
{
    public record UpdateEntityLocationCommand(Guid Id, Guid[] EntityIds, string LocationName, LocationType LocationType, string PosCode, string PhysicalAddress, bool IsActive) : IRequest<Result>;

}
