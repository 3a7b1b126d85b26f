/*
 * Asks MediatR for one participation record by Id, answered with a Result wrapping its detail
 * record.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.RenderingProviderPlanParticipations.Queries.GetRenderingProviderPlanParticipationDetail;

public record GetRenderingProviderPlanParticipationDetailQuery(Guid Id) : IRequest<Result<RenderingProviderPlanParticipationDetailDto>>;
