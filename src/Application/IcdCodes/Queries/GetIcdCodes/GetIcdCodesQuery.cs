/*
 * Defines a MediatR request answered with a PaginatedList of IcdCodeDto, carrying optional search,
 * sort and column-filter criteria plus paging.
 */
using MediatR;
using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.IcdCodes.Queries.GetIcdCodes
{

    /// <summary>
    /// Every criterion defaults to null; paging defaults to page 1 with 10 items.
    /// </summary>
    public record GetIcdCodesQuery(
        string? Code = null,
        string? Version = null,
        bool? IsActive = null,
        string? Search = null,
        string? SearchField = null,
        string? SortBy = null,
        string? SortOrder = null,
        string? FilterCode = null,
        string? FilterDescription = null,
        string? FilterVersion = null,
        bool? FilterIsBillable = null,
        int PageNumber = 1,
        int PageSize = 10
    ) : IRequest<PaginatedList<IcdCodeDto>>;
}
