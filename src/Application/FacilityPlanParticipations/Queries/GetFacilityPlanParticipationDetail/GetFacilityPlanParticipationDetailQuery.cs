/*
 * MediatR request for one participation by Id, answered with a Result that wraps its detail DTO.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.FacilityPlanParticipations.Queries.GetFacilityPlanParticipationDetail;

public record GetFacilityPlanParticipationDetailQuery(Guid Id) : IRequest<Result<FacilityPlanParticipationDetailDto>>;
