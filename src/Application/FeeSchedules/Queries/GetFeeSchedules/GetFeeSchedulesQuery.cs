/*
 * Defines a MediatR request that carries optional filter, search, sort and paging values for
 * listing fee schedules, and is answered with a paginated list of FeeScheduleDto.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeSchedules;

/// <summary>
/// Every filter, search and sort value defaults to null, so a caller sets only the ones it needs.
/// Paging defaults to page 1 with a page size of 10.
/// </summary>
public record GetFeeSchedulesQuery(
    FeeScheduleCategory? Category = null,
    string? State = null,
    FeeScheduleStatus? Status = null,
    int? Year = null,
    string? Search = null,
    string? SearchField = null,
    string? SearchFields = null,
    string? SortBy = null,
    string? SortOrder = null,
    string? FilterScheduleCode = null,
    string? FilterAdoptFeeScheduleId = null,
    string? FilterState = null,
    FeeScheduleGeoType? FilterGeoType = null,
    string? FilterGeoCode = null,
    string? FilterGeoName = null,
    BillingType? FilterBillingType = null,
    int? FilterEffectiveYear = null,
    string? FilterCreatedBy = null,
    DateTime? FilterCreatedFrom = null,
    DateTime? FilterCreatedTo = null,
    int PageNumber = 1,
    int PageSize = 10) : IRequest<PaginatedList<FeeScheduleDto>>;
