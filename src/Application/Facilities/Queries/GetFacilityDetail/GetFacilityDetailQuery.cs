/*
 * MediatR request for one facility by Id, answered with Result<FacilityDetailDto>.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.Facilities.Queries.GetFacilityDetail;

public record GetFacilityDetailQuery(Guid Id) : IRequest<Result<FacilityDetailDto>>;
