using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Common.Security;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.CptHcpcsCodes.Queries.GetCptHcpcsCodes;

/// <summary>
/// Query to get a paginated list of CPT/HCPCS codes with optional filtering and search.
/// </summary>
[Authorize(Roles = "SuperAdmin,Admin,User")]
public record GetCptHcpcsCodesQuery(
    string? Code = null,
    CptHcpcsCodeType? CodeType = null,
    bool? IsActive = null,
    string? Search = null,
    string? SearchField = null,
    string? SearchFields = null,
    string? SortBy = null,
    string? SortOrder = null,
    // Column filters
    string? FilterCode = null,
    string? FilterShortDescription = null,
    CptHcpcsCodeType? FilterCodeType = null,
    bool? FilterIsAddOn = null,
    int PageNumber = 1,
    int PageSize = 10
) : IRequest<PaginatedList<CptHcpcsCodeDto>>;
