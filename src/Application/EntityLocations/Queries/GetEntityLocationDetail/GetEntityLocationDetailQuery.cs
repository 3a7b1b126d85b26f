/*
 * Requests one location's detail by Id; the response wraps EntityLocationDetailDto in a Result.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.EntityLocations.Queries.GetEntityLocationDetail
{
    public record GetEntityLocationDetailQuery(Guid Id) : IRequest<Result<EntityLocationDetailDto>>;
}
