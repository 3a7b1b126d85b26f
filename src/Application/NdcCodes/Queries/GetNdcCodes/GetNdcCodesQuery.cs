/*
 * Carries a request for one page of NDC codes as a MediatR message, which a registered handler
 * answers with a PaginatedList of NdcCodeDto.
 */
using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.NdcCodes.Queries.GetNdcCodes;

/// <summary>
/// Every criterion defaults to null, so callers name only those they set; paging defaults to page 1
/// with 10 items each.
/// </summary>
public record GetNdcCodesQuery(
    string? NdcCodeValue = null,
    bool? IsActive = null,
    string? Search = null,
    string? SearchField = null,
    string? SortBy = null,
    string? SortOrder = null,
    string? FilterNdcCodeValue = null,
    string? FilterDescription = null,
    string? FilterPackageSize = null,
    string? FilterUnitOfMeasure = null,
    DateTime? FilterEffectiveStartFrom = null,
    DateTime? FilterEffectiveStartTo = null,
    DateTime? FilterEffectiveEndFrom = null,
    DateTime? FilterEffectiveEndTo = null,
    int PageNumber = 1,
    int PageSize = 10) : IRequest<PaginatedList<NdcCodeDto>>;
