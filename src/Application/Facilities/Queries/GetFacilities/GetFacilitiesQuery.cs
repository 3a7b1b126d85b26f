using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.Facilities.Queries.GetFacilities;

/// <summary>
/// Query to get paginated list of facilities.
/// </summary>
public record GetFacilitiesQuery(
    Guid? OrganizationId = null,
    Guid? EntityId = null,
    bool? IsActive = null,

    // ----- Quick Search -----

    string? Search = null,

    // ----- Legacy support -----

    string? SearchField = null,
    string? SearchFields = null,

    // ----- Sorting -----

    string? SortBy = null,
    string? SortOrder = null,

    // ----- SmartTable ClientSide pattern filters -----

    string? FilterName = null,
    string? FilterFacilityType = null,
    string? FilterAddress = null,
    string? FilterPosCode = null,
    string? FilterCreatedBy = null,

    DateTime? FilterCreatedFrom = null,
    DateTime? FilterCreatedTo = null,

    // ----- Pagination -----

    int PageNumber = 1,
    int PageSize = 10) : IRequest<PaginatedList<FacilityListItemDto>>;
