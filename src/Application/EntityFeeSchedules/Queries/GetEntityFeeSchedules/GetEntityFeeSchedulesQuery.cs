/*
 * MediatR request for one page of entity fee-schedule rows, carrying grid search, sorting, column
 * filters and paging, answered with a PaginatedList of list-item records.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.EntityFeeSchedules.Queries.GetEntityFeeSchedules;

/// <summary>
/// Every parameter is optional, so an empty query asks for page 1 with 10 rows and no search or
/// filters.
/// </summary>
public record GetEntityFeeSchedulesQuery(
    // Grid Search
    string? Search = null,
    string? SearchField = null,
    string? SearchFields = null,
    string? SortBy = null,
    string? SortOrder = null,
    // Custom filters
    string? FilterEntityName = null,
    string? FilterDba = null,
    EntityType? FilterEntityType = null,
    CommercialInStrategy? FilterBillableStrategy = null,
    CommercialInStrategy? FilterExpectedStrategy = null,
    string? FilterCreatedBy = null,
    DateTime? FilterCreatedFrom = null,
    DateTime? FilterCreatedTo = null,
    // Pagination
    int PageNumber = 1,
    int PageSize = 10) : IRequest<PaginatedList<EntityFeeScheduleListItemDto>>;
