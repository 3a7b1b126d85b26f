/*
 * Builds one page of modifier records for a grid. It starts from an untracked modifier query and
 * narrows it in this order: the request's direct filters, an optional free-text search, then the
 * column filters from ApplyFilters. ApplySort orders the result and the query is then paged, so
 * TotalCount reflects every filter. Creator names are looked up afterwards, only for the rows on
 * the returned page, and copied into the DTOs.
 */
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Modifiers.Queries.GetModifiers;

public class GetModifiersQueryHandler : IRequestHandler<GetModifiersQuery, PaginatedList<ModifierDto>>
{
    private readonly IApplicationDbContext _context;

    public GetModifiersQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<ModifierDto>> Handle(GetModifiersQuery request, CancellationToken cancellationToken)
    {
        // The normalized page and size are used both for the query and for the returned list.
        var (page, size) = Common.Constants.PaginationDefaults.Normalize(request.PageNumber, request.PageSize);
        // Rows are only read and mapped to DTOs, so the context does not track them.
        var query = _context.Modifiers.AsNoTracking();
        if (!string.IsNullOrWhiteSpace(request.ModifierCode))
            query = query.Where(c => c.ModifierCode.Contains(request.ModifierCode.Trim()));
        if (request.ModifierType.HasValue)
            query = query.Where(c => c.ModifierType == request.ModifierType);
        if (request.IsActive.HasValue)
            query = query.Where(c => c.IsActive == request.IsActive.Value);
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var search = request.Search.Trim();
            var searchField = request.SearchField?.Trim();
            // Field names match case-sensitively, and a null or unrecognised SearchField falls
            // through to the multi-field default branch.
            switch (searchField)
            {
                case "modifierCode":
                    query = query.Where(c => c.ModifierCode.Contains(search));
                    break;
                case "description":
                    query = query.Where(c => c.Description.Contains(search));
                    break;
                case "modifierType":
                    var matching = Common.Helpers.GridSearchHelper.MatchEnum<Domain.Enums.ModifierType>(search);
                    // If the text matches no enum value, the query is forced to return nothing
                    // rather than skipping the filter.
                    if (matching.Count > 0)
                        query = query.Where(c => matching.Contains(c.ModifierType));
                    else
                        query = query.Where(_ => false);
                    break;
                case "createdBy":
                    var userIds = GridSearchHelper.CreatedByUserIds(_context, search);
                    // Rows with no creator can never match a creator search.
                    query = query.Where(c => c.CreatedBy != null && userIds.Contains(c.CreatedBy));
                    break;
                default:
                    // The chosen fields are OR-ed together, and an empty parsed list means all
                    // four fields. For example, if SearchFields names only description, a row
                    // matches only when its Description contains the text.
                    var fields = GridSearchHelper.ParseSearchFields(request.SearchFields);
                    var all = fields.Count == 0;
                    var fModifierCode = all || fields.Contains("modifierCode");
                    var fDescription = all || fields.Contains("description");
                    var fModifierType = all || fields.Contains("modifierType");
                    var fCreatedBy = all || fields.Contains("createdBy");
                    // The enum matches and user ids are computed before the Where, so the lambda
                    // captures plain lists. A field that is switched off gets an empty list and is
                    // short-circuited by its flag.
                    var modifierTypeMatches = fModifierType ? Common.Helpers.GridSearchHelper.MatchEnum<Domain.Enums.ModifierType>(search) : new List<Domain.Enums.ModifierType>();
                    var createdByIds = fCreatedBy ? GridSearchHelper.CreatedByUserIds(_context, search).ToList() : new List<string>();
                    query = query.Where(c =>
                        (fModifierCode && c.ModifierCode.Contains(search)) ||
                        (fDescription && c.Description.Contains(search)) ||
                        (fModifierType && modifierTypeMatches.Contains(c.ModifierType)) ||
                        (fCreatedBy && c.CreatedBy != null && createdByIds.Contains(c.CreatedBy)));
                    break;
            }
        }

        // Column filters are applied after the search, so a row must satisfy both.
        query = ApplyFilters(query, request);
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        // Ordering is applied before paging, so each page is a slice of the sorted sequence.
        var paginated = await PaginatedList<Modifier>.CreateAsync(query, page, size, cancellationToken);
        // Names are resolved only for the creators on this page, not for every matching row.
        var resolveName = await CreatedByNameResolver.BuildAsync(_context, paginated.Items.Select(c => c.CreatedBy), cancellationToken);
        var items = paginated.Items.Select(c => new ModifierDto(
            c.Id, c.ModifierCode, c.Description, c.ModifierType, c.IsActive)
        {
            CreatedAt = c.CreatedAt,
            UpdatedAt = c.UpdatedAt,
            CreatedByName = resolveName(c.CreatedBy)
        }).ToList();

        return new PaginatedList<ModifierDto>(items, paginated.TotalCount, page, size);
    }


    /// <summary>
    /// Each non-blank column filter adds another AND condition, and blank or absent filters are
    /// ignored.
    /// </summary>
    private IQueryable<Modifier> ApplyFilters(IQueryable<Modifier> query, GetModifiersQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterModifierCode))
        {
            var v = request.FilterModifierCode.Trim();
            query = query.Where(c => c.ModifierCode.Contains(v));
        }
        if (!string.IsNullOrWhiteSpace(request.FilterDescription))
        {
            var v = request.FilterDescription.Trim();
            query = query.Where(c => c.Description.Contains(v));
        }
        if (request.FilterModifierType.HasValue)
        {
            query = query.Where(c => c.ModifierType == request.FilterModifierType.Value);
        }
        if (!string.IsNullOrWhiteSpace(request.FilterCreatedBy))
        {
            var v = request.FilterCreatedBy.Trim();
            // This stays an unexecuted query and is composed into the modifier query. It matches
            // users whose user name or email contains the text, with ids turned into strings to
            // compare against CreatedBy.
            var userIds = _context.Users
                .Where(u => (u.UserName != null && u.UserName.Contains(v)) || u.Email.Contains(v))
                .Select(u => u.Id.ToString());
            query = query.Where(c => c.CreatedBy != null && userIds.Contains(c.CreatedBy));
        }
        if (request.FilterCreatedFrom.HasValue)
        {
            // The time of day is dropped, so the range starts at midnight of the From day.
            var from = request.FilterCreatedFrom.Value.Date;
            query = query.Where(c => c.CreatedAt >= from);
        }
        if (request.FilterCreatedTo.HasValue)
        {
            // The upper bound is exclusive midnight of the following day. A To value on day D at
            // 15:30 becomes the start of D+1, so every row created on D still qualifies.
            var toExclusive = request.FilterCreatedTo.Value.Date.AddDays(1);
            query = query.Where(c => c.CreatedAt < toExclusive);
        }
        return query;
    }

    private IQueryable<Modifier> ApplySort(IQueryable<Modifier> query, string? sortBy, string? sortOrder)
    {
        // Only "desc", in any letter case, sorts descending; null or any other value sorts
        // ascending.
        var desc = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);
        // Keys match case-sensitively. A null or unknown sortBy orders by ModifierCode ascending
        // and ignores desc.
        return sortBy switch
        {
            "modifierCode" => desc ? query.OrderByDescending(c => c.ModifierCode) : query.OrderBy(c => c.ModifierCode),
            "description" => desc ? query.OrderByDescending(c => c.Description) : query.OrderBy(c => c.Description),
            "modifierType" => desc ? query.OrderByDescending(c => c.ModifierType) : query.OrderBy(c => c.ModifierType),
            "createdAt" => desc ? query.OrderByDescending(c => c.CreatedAt) : query.OrderBy(c => c.CreatedAt),
            "createdBy" => query.OrderByCreatedByName(_context, desc),
            "isActive" => desc ? query.OrderByDescending(c => c.IsActive) : query.OrderBy(c => c.IsActive),
            _ => query.OrderBy(c => c.ModifierCode)
        };
    }
}
