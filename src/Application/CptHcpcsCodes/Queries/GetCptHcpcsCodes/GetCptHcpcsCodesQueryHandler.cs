/*
 * Answers a paged list request over CptHcpcsCodes by building a single untracked query in stages:
 * the direct Code, CodeType and IsActive filters, then an optional free-text search, then the
 * Filter* column filters, then a sort. Every stage adds AND conditions, so each one can only
 * narrow the result. The rows are projected to CptHcpcsCodeDto and passed to
 * PaginatedList.CreateAsync with the normalized page number and size, and the database is not
 * queried before that call.
 */
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.CptHcpcsCodes.Queries.GetCptHcpcsCodes;

public class GetCptHcpcsCodesQueryHandler : IRequestHandler<GetCptHcpcsCodesQuery, PaginatedList<CptHcpcsCodeDto>>
{
    private readonly IApplicationDbContext _context;

    public GetCptHcpcsCodesQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<CptHcpcsCodeDto>> Handle(GetCptHcpcsCodesQuery request, CancellationToken cancellationToken)
    {
        var (pageNumber, pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        // Rows are only read and projected to DTOs, so change tracking is turned off.
        var query = _context.CptHcpcsCodes.AsNoTracking();

        if (!string.IsNullOrWhiteSpace(request.Code))
        {
            // This is a substring match, so "992" matches "99213".
            query = query.Where(c => c.Code.Contains(request.Code.Trim()));
        }

        if (request.CodeType.HasValue)
            query = query.Where(c => c.CodeType == request.CodeType.Value);
        if (request.IsActive.HasValue)
            query = query.Where(c => c.IsActive == request.IsActive.Value);

        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var s = request.Search.Trim();
            // A null or blank SearchField gives null here and falls to the default branch.
            var searchField = request.SearchField?.Trim();

            // Known field names are matched exactly and with case sensitivity, and each one
            // restricts the search to that column. Any other value falls to the combined
            // multi-column search in the default branch.
            switch (searchField)
            {
                case "code":
                    query = query.Where(c => c.Code.Contains(s));
                    break;
                case "shortDescription":
                    query = query.Where(c => c.ShortDescription.Contains(s));
                    break;
                case "longDescription":
                    // Rows whose LongDescription is null never match this search.
                    query = query.Where(c => c.LongDescription != null && c.LongDescription.Contains(s));
                    break;
                case "codeType":
                    var matching = GridSearchHelper.MatchEnum<Domain.Enums.CptHcpcsCodeType>(s);
                    // When the text matches no CptHcpcsCodeType name, the query yields nothing
                    // rather than skipping the condition.
                    query = matching.Count > 0 ? query.Where(c => matching.Contains(c.CodeType)) : query.Where(_ => false);
                    break;
                default:
                    // When the parsed list is empty, all three columns are searched. For example,
                    // SearchFields "code" leaves only fCode true. LongDescription is never part of
                    // this combined search.
                    var fields = GridSearchHelper.ParseSearchFields(request.SearchFields);
                    var fCode = fields.Count == 0 || fields.Contains("code");
                    var fShortDescription = fields.Count == 0 || fields.Contains("shortDescription");
                    var fCodeType = fields.Count == 0 || fields.Contains("codeType");
                    // An empty list makes the CodeType test false when that column is excluded.
                    var codeTypeMatches = fCodeType ? GridSearchHelper.MatchEnum<Domain.Enums.CptHcpcsCodeType>(s) : new List<Domain.Enums.CptHcpcsCodeType>();
                    query = query.Where(c =>
                        (fCode && c.Code.Contains(s)) ||
                        (fShortDescription && c.ShortDescription.Contains(s)) ||
                        (fCodeType && codeTypeMatches.Contains(c.CodeType))
                    );
                    break;
            }
        }

        // Column filters run after the search and are combined with it by AND.
        query = ApplyFilters(query, request);
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        return await PaginatedList<CptHcpcsCodeDto>.CreateAsync(
            query.Select(c => new CptHcpcsCodeDto(
                c.Id,
                c.Code,
                c.ShortDescription,
                c.LongDescription,
                c.CodeType,
                c.IsAddOn,
                c.EffectiveStartDate,
                c.EffectiveEndDate,
                c.IsActive)),
            pageNumber, pageSize, cancellationToken);
    }

    /// <summary>
    /// Applies the per-column filters. Blank strings and null values are ignored, and text values
    /// are trimmed into locals before they go into the query.
    /// </summary>
    private static IQueryable<CptHcpcsCode> ApplyFilters(IQueryable<CptHcpcsCode> query, GetCptHcpcsCodesQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterCode))
        {
            var value = request.FilterCode.Trim();
            query = query.Where(c => c.Code.Contains(value));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterShortDescription))
        {
            var value = request.FilterShortDescription.Trim();
            query = query.Where(c => c.ShortDescription.Contains(value));
        }

        if (request.FilterCodeType.HasValue)
            query = query.Where(c => c.CodeType == request.FilterCodeType.Value);
        if (request.FilterIsAddOn.HasValue)
            query = query.Where(c => c.IsAddOn == request.FilterIsAddOn.Value);

        return query;
    }

    /// <summary>
    /// Sorts on the column named in sortBy, matched exactly. Any value other than "desc" (compared
    /// without case) sorts ascending. A null or unknown sortBy orders by Code ascending and ignores
    /// sortOrder, so the query handed to paging is always ordered.
    /// </summary>
    private static IQueryable<CptHcpcsCode> ApplySort(IQueryable<CptHcpcsCode> query, string? sortBy, string? sortOrder)
    {
        var desc = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);
        return sortBy switch
        {
            "code" => desc ? query.OrderByDescending(c => c.Code) : query.OrderBy(c => c.Code),
            "shortDescription" => desc ? query.OrderByDescending(c => c.ShortDescription) : query.OrderBy(c => c.ShortDescription),
            "codeType" => desc ? query.OrderByDescending(c => c.CodeType) : query.OrderBy(c => c.CodeType),
            "isAddOn" => desc ? query.OrderByDescending(c => c.IsAddOn) : query.OrderBy(c => c.IsAddOn),
            "effectiveStartDate" => desc ? query.OrderByDescending(c => c.EffectiveStartDate) : query.OrderBy(c => c.EffectiveStartDate),
            "isActive" => desc ? query.OrderByDescending(c => c.IsActive) : query.OrderBy(c => c.IsActive),
            _ => query.OrderBy(c => c.Code),
        };
    }
}
