/*
 * Builds one page of add-on code records for a grid. Handle normalizes paging and starts an
 * untracked query. It narrows that query with optional exact filters, a free-text search, and the
 * per-column filters in ApplyFilters, then orders it in ApplySort. Every supplied criterion is
 * combined with AND, so a row must satisfy all of them. After paging, only the creators on the
 * returned page are resolved to display names, and each entity is projected into a DTO.
 */
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.AddOnCodes.Queries.GetAddOnCodes;

public class GetAddOnCodesQueryHandler : IRequestHandler<GetAddOnCodesQuery, PaginatedList<AddOnCodeDto>>
{
    private readonly IApplicationDbContext _context;

    public GetAddOnCodesQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<AddOnCodeDto>> Handle(GetAddOnCodesQuery request, CancellationToken cancellationToken)
    {
        // The normalized pair, not the raw request values, is passed to CreateAsync and again to
        // the returned list, so the reported page number and size match what was queried.
        var (pageNumber, pageSize) = Common.Constants.PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        // Entities are only read and mapped to DTOs, so change tracking is turned off.
        IQueryable<AddOnCode> query = _context.AddOnCodes
            .AsNoTracking();

        // The Code filter trims its input. A search on the code column further down adds a second,
        // independent Contains condition on Code.
        if (!string.IsNullOrWhiteSpace(request.Code))
            query = query.Where(c => c.Code.Contains(request.Code.Trim()));
        if (request.CodeType.HasValue)
            query = query.Where(c => c.CodeType == request.CodeType.Value);
        if (request.IsActive.HasValue)
            query = query.Where(c => c.IsActive == request.IsActive.Value);

        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var s = request.Search.Trim();
            var searchField = request.SearchField?.Trim();
            // SearchField picks a single column. A null, blank or unrecognized field falls through
            // to the default branch.
            switch (searchField)
            {
                case "code":
                    query = query.Where(c => c.Code.Contains(s));
                    break;
                case "shortDescription":
                    query = query.Where(c => c.ShortDescription.Contains(s));
                    break;
                case "longDescription":
                    query = query.Where(c => c.LongDescription != null && c.LongDescription.Contains(s));
                    break;
                case "codeType":
                    var matching = GridSearchHelper.MatchEnum<CptHcpcsCodeType>(s);
                    // If the text matches no enum value, Where(c => false) yields an empty result
                    // instead of dropping the condition.
                    query = matching.Count > 0 ? query.Where(c => matching.Contains(c.CodeType)) : query.Where(c => false);
                    break;
                case "createdBy":
                    var userIds = GridSearchHelper.CreatedByUserIds(_context, s);
                    query = query.Where(c => c.CreatedBy != null && userIds.Contains(c.CreatedBy));
                    break;
                default:
                    // An empty SearchFields list means both code and creator are searched. For
                    // example, listing only "code" sets fCreatedBy false, skips the user lookup,
                    // and rows match on Code alone.
                    var fields = GridSearchHelper.ParseSearchFields(request.SearchFields);
                    bool fCode = fields.Count == 0 || fields.Contains("code");
                    bool fCreatedBy = fields.Count == 0 || fields.Contains("createdBy");
                    var createdByIds = fCreatedBy ? GridSearchHelper.CreatedByUserIds(_context, s).ToList() : new System.Collections.Generic.List<string>();
                    // The two column tests are joined with OR, so a row matches when either one
                    // matches. The flags act as constants inside the expression.
                    query = query.Where(c =>
                        (fCode && c.Code.Contains(s)) ||
                        (fCreatedBy && c.CreatedBy != null && createdByIds.Contains(c.CreatedBy)));
                    break;
            }
        }

        // Column filters are applied after the search and combined with it, so both must hold.
        query = ApplyFilters(query, request);
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        // Paging runs on the sorted query. ApplySort always applies an ordering, falling back to
        // Code when no sort column is given.
        var paginated = await PaginatedList<AddOnCode>.CreateAsync(query, pageNumber, pageSize, cancellationToken);
        // Names are looked up only for the creators on this page, not for the whole filtered set.
        var resolveName = await CreatedByNameResolver.BuildAsync(
            _context,
            paginated.Items.Select(c => c.CreatedBy),
            cancellationToken);

        return new PaginatedList<AddOnCodeDto>(
            paginated.Items.Select(c => new AddOnCodeDto(
                c.Id,
                c.Code,
                c.ShortDescription,
                c.LongDescription,
                c.CodeType,
                c.EffectiveStartDate,
                c.EffectiveEndDate,
                c.IsActive)
            {
                CreatedAt = c.CreatedAt,
                UpdatedAt = c.UpdatedAt,
                CreatedByName = resolveName(c.CreatedBy)
            }).ToList(),
            paginated.TotalCount,
            pageNumber,
            pageSize);
    }

    /// <summary>
    /// Each date range is inclusive by calendar day. Lower bounds use the date part. Upper bounds
    /// use the next midnight as an exclusive limit: a To value of 10 March 15:30 becomes &lt; 11
    /// March 00:00, so any value on 10 March is kept. When a bound on a nullable date is given,
    /// rows with a null date are excluded.
    /// </summary>
    private IQueryable<AddOnCode> ApplyFilters(IQueryable<AddOnCode> query, GetAddOnCodesQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterShortDescription))
        {
            var pattern = request.FilterShortDescription.Trim();
            query = query.Where(c => c.ShortDescription.Contains(pattern));
        }
        if (!string.IsNullOrWhiteSpace(request.FilterLongDescription))
        {
            var pattern = request.FilterLongDescription.Trim();
            query = query.Where(c => c.LongDescription != null && c.LongDescription.Contains(pattern));
        }
        if (request.FilterEffectiveStartFrom.HasValue)
        {
            var from = request.FilterEffectiveStartFrom.Value.Date;
            query = query.Where(c => c.EffectiveStartDate != null && c.EffectiveStartDate >= from);
        }
        if (request.FilterEffectiveStartTo.HasValue)
        {
            var toExclusive = request.FilterEffectiveStartTo.Value.Date.AddDays(1);
            query = query.Where(c => c.EffectiveStartDate != null && c.EffectiveStartDate < toExclusive);
        }
        if (request.FilterEffectiveEndFrom.HasValue)
        {
            var from = request.FilterEffectiveEndFrom.Value.Date;
            query = query.Where(c => c.EffectiveEndDate != null && c.EffectiveEndDate >= from);
        }
        if (request.FilterEffectiveEndTo.HasValue)
        {
            var toExclusive = request.FilterEffectiveEndTo.Value.Date.AddDays(1);
            query = query.Where(c => c.EffectiveEndDate != null && c.EffectiveEndDate < toExclusive);
        }
        if (!string.IsNullOrWhiteSpace(request.FilterCreatedBy))
        {
            var pattern = request.FilterCreatedBy.Trim();
            // Users are matched by a substring of either user name or email. Ids are converted to
            // strings to compare with CreatedBy. The set is kept as an IQueryable and is not
            // loaded here.
            IQueryable<string> userIds = _context.Users
                .Where(u => (u.UserName != null && u.UserName.Contains(pattern)) || u.Email.Contains(pattern))
                .Select(u => u.Id.ToString());
            query = query.Where(c => c.CreatedBy != null && userIds.Contains(c.CreatedBy));
        }
        if (request.FilterCreatedFrom.HasValue)
        {
            var from = request.FilterCreatedFrom.Value.Date;
            query = query.Where(c => c.CreatedAt >= from);
        }
        if (request.FilterCreatedTo.HasValue)
        {
            var toExclusive = request.FilterCreatedTo.Value.Date.AddDays(1);
            query = query.Where(c => c.CreatedAt < toExclusive);
        }
        return query;
    }

    private IQueryable<AddOnCode> ApplySort(IQueryable<AddOnCode> query, string? sortBy, string? sortOrder)
    {
        // Only "desc", in any letter case, sorts descending. Null or any other value sorts
        // ascending.
        bool desc = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);
        // Column keys are matched case-sensitively. An unknown or null key sorts by Code ascending
        // and ignores the requested direction.
        return sortBy switch
        {
            "code" => desc ? query.OrderByDescending(c => c.Code) : query.OrderBy(c => c.Code),
            "shortDescription" => desc ? query.OrderByDescending(c => c.ShortDescription) : query.OrderBy(c => c.ShortDescription),
            "codeType" => desc ? query.OrderByDescending(c => c.CodeType) : query.OrderBy(c => c.CodeType),
            "effectiveStartDate" => desc ? query.OrderByDescending(c => c.EffectiveStartDate) : query.OrderBy(c => c.EffectiveStartDate),
            "effectiveEndDate" => desc ? query.OrderByDescending(c => c.EffectiveEndDate) : query.OrderBy(c => c.EffectiveEndDate),
            "isActive" => desc ? query.OrderByDescending(c => c.IsActive) : query.OrderBy(c => c.IsActive),
            "createdAt" => desc ? query.OrderByDescending(c => c.CreatedAt) : query.OrderBy(c => c.CreatedAt),
            "createdBy" => query.OrderByCreatedByName(_context, desc),
            _ => query.OrderBy(c => c.Code)
        };
    }
}
