/*
 * Describes a MediatR request for one page of add-on code records, carrying optional filter,
 * search, sort and paging values for its handler.
 */
using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.AddOnCodes.Queries.GetAddOnCodes;

/// <summary>
/// Every member has a default, so callers pass only what they need: unset filters stay null, and
/// paging starts at page 1 with 10 items.
/// </summary>
public record GetAddOnCodesQuery(
    string? Code = null,
    Domain.Enums.CptHcpcsCodeType? CodeType = null,
    bool? IsActive = null,
    // Global search
    string? Search = null,
    string? SearchField = null,
    string? SearchFields = null,
    // Sorting
    string? SortBy = null,
    string? SortOrder = null,
    // Advanced Filtering
    string? FilterShortDescription = null,
    string? FilterLongDescription = null,
    DateTime? FilterEffectiveStartFrom = null,
    DateTime? FilterEffectiveStartTo = null,
    DateTime? FilterEffectiveEndFrom = null,
    DateTime? FilterEffectiveEndTo = null,
    string? FilterCreatedBy = null,
    DateTime? FilterCreatedFrom = null,
    DateTime? FilterCreatedTo = null,
    // Pagination
    int PageNumber = 1,
    int PageSize = 10) : IRequest<PaginatedList<AddOnCodeDto>>;
