using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLines;

/// <summary>
/// Search matches part of the code, ZIP or modifier.
/// </summary>
public record GetFeeScheduleLinesQuery(
    Guid FeeScheduleId,
    string? Search = null,
    int PageNumber = 1,
    int PageSize = 10) : IRequest<PaginatedList<FeeScheduleLineDto>>;
