/*
 * Requests one participation's detail by Id; the Result wraps the detail record.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.EntityPlanParticipations.Queries.GetEntityPlanParticipationDetail;
public record GetEntityPlanParticipationDetailQuery(Guid Id) : IRequest<Result<EntityPlanParticipationDetailDto>>;
