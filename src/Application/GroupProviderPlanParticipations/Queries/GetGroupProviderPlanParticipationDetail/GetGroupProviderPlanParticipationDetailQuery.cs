/*
 * A MediatR request for one participation's detail, looked up by Id and answered with a Result
 * wrapping the detail DTO.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.GroupProviderPlanParticipations.Queries.GetGroupProviderPlanParticipationDetail;

public record GetGroupProviderPlanParticipationDetailQuery(Guid Id)
    : IRequest<Result<GroupProviderPlanParticipationDetailDto>>;
