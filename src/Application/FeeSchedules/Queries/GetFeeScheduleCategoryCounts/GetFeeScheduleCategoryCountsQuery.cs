/*
 * A parameterless MediatR request whose response type is FeeScheduleCategoryCountsDto.
 */
using MediatR;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleCategoryCounts;

public record GetFeeScheduleCategoryCountsQuery : IRequest<FeeScheduleCategoryCountsDto>;
