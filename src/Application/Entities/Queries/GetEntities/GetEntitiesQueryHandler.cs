/*
 * Answers a paged list request for entities by building one read-only EF Core query with each
 * entity's organization loaded. The query is narrowed in a fixed order: scope and status filters,
 * then an optional text search, then column filters, then sorting, then paging. Every filter and
 * the search are combined with AND, and only the default search branch combines fields with OR.
 * After paging, creator display names are resolved only for the rows on the returned page, and
 * those rows are mapped to list DTOs.
 */
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using MediatR;

namespace MeldaLix.Application.Entities.Queries.GetEntities;

public class GetEntitiesQueryHandler : IRequestHandler<GetEntitiesQuery, PaginatedList<EntityListItemDto>>
{
    private readonly IApplicationDbContext _context;

    public GetEntitiesQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<EntityListItemDto>> Handle(GetEntitiesQuery request, CancellationToken cancellationToken)
    {
        // The normalized page number and size are used both to fetch the page and to build the
        // returned list, so the response reports the values actually applied, not the raw request
        // values.
        var (pageNumber, pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        // The organization is included because the mapping reads Organization?.Name, and a null
        // organization yields a null name.
        var query = _context.Entities
            .AsNoTracking()
            .Include(e => e.Organization)
            .AsQueryable();

        // Exact scope filters
        if (request.OrganizationId.HasValue)
            query = query.Where(e => e.OrganizationId == request.OrganizationId.Value);

        // Any() keeps each entity at most once, however many of its provider links match, because
        // it filters rather than joins.
        if (request.EntityProviderId.HasValue)
            query = query.Where(e => e.ProviderLinks.Any(l => l.EntityProviderId == request.EntityProviderId.Value));

        if (request.EntityLocationId.HasValue)
            query = query.Where(e => e.LocationLinks.Any(l => l.EntityLocationId == request.EntityLocationId.Value));

        // Exact status filter
        if (request.Status.HasValue)
            query = query.Where(e => e.Status == request.Status.Value);

        // Apply generic search (field-specific or multi-field)
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            // The search text is trimmed once here and reused by every branch below, so leading
            // and trailing spaces never take part in matching.
            var searchValue = request.Search.Trim();
            var searchField = request.SearchField?.Trim();

            // The field names are matched exactly and case-sensitively. A null, blank, unknown or
            // differently cased field such as "LegalName" falls to the default multi-field search.
            switch (searchField)
            {
                case "legalName":
                    query = query.Where(e => e.LegalName.Contains(searchValue));
                    break;
                case "dba":
                    query = query.Where(e => e.Dba != null && e.Dba.Contains(searchValue));
                    break;
                case "groupNpi":
                    query = query.Where(e => e.GroupNpi.Contains(searchValue));
                    break;
                case "taxId":
                    query = query.Where(e => e.TaxId.Contains(searchValue));
                    break;
                case "type":
                    var matchingTypes = GridSearchHelper.MatchEnum<EntityType>(searchValue);
                    // If no enum value matches the text, Where(e => false) returns an empty result
                    // instead of ignoring the search, so a search like "xyz" on type finds
                    // nothing.
                    query = matchingTypes.Count > 0 ? query.Where(e => matchingTypes.Contains(e.Type)) : query.Where(e => false);
                    break;
                case "status":
                    var matchingStatuses = GridSearchHelper.MatchEnum<EntityStatus>(searchValue);
                    query = matchingStatuses.Count > 0 ? query.Where(e => matchingStatuses.Contains(e.Status)) : query.Where(e => false);
                    break;
                case "createdBy":
                    var userIds = GridSearchHelper.CreatedByUserIds(_context, searchValue);
                    // Entities with a null CreatedBy can never match a creator search.
                    query = query.Where(e => e.CreatedBy != null && userIds.Contains(e.CreatedBy));
                    break;
                default:
                    var searchFields = GridSearchHelper.ParseSearchFields(request.SearchFields);
                    // An empty list of search fields means that all seven fields are searched.
                    bool useAll = searchFields.Count == 0;
                    bool fLegal = useAll || searchFields.Contains("legalName");
                    bool fDba = useAll || searchFields.Contains("dba");
                    bool fGroupNpi = useAll || searchFields.Contains("groupNpi");
                    bool fTaxId = useAll || searchFields.Contains("taxId");
                    bool fType = useAll || searchFields.Contains("type");
                    bool fStatus = useAll || searchFields.Contains("status");
                    bool fCreatedBy = useAll || searchFields.Contains("createdBy");
                    // The enum matches and user ids are computed before the query is built and are
                    // used as fixed values inside it. A field that is switched off gets an empty
                    // list, so its Contains test is always false.
                    var typeMatches = fType ? GridSearchHelper.MatchEnum<EntityType>(searchValue)
                                            : new List<EntityType>();
                    var statusMatches = fStatus ? GridSearchHelper.MatchEnum<EntityStatus>(searchValue)
                                                : new List<EntityStatus>();
                    var createdByIds = fCreatedBy ? GridSearchHelper.CreatedByUserIds(_context, searchValue).ToList()
                                                  : new List<string>();
                    // The enabled fields are combined with OR. A disabled flag makes its clause
                    // false, so an entity matches when any enabled field matches.
                    query = query.Where(e =>
                        (fLegal     && e.LegalName.Contains(searchValue))     ||
                        (fDba       && e.Dba != null && e.Dba.Contains(searchValue)) ||
                        (fGroupNpi  && e.GroupNpi.Contains(searchValue))      ||
                        (fTaxId     && e.TaxId.Contains(searchValue))         ||
                        (fType      && typeMatches.Contains(e.Type))          ||
                        (fStatus    && statusMatches.Contains(e.Status))      ||
                        (fCreatedBy && e.CreatedBy != null && createdByIds.Contains(e.CreatedBy)));
                    break;
            }
        }

        // Apply column filters
        query = ApplyFilters(query, request);

        // Apply sorting
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        // Paging runs on the fully filtered and sorted query, so the page's contents depend on the
        // tie-broken order built in ApplySort.
        var paginated = await PaginatedList<Entity>.CreateAsync(query, pageNumber, pageSize, cancellationToken);
        // The creator-name lookup is built after paging, so only the CreatedBy values on this page
        // are resolved.
        var resolveName = await CreatedByNameResolver.BuildAsync(
            _context, paginated.Items.Select(e => e.CreatedBy), cancellationToken);

        var dtoItems = paginated.Items.Select(e => new EntityListItemDto(
            e.Id, e.LegalName, e.Dba, e.GroupNpi, e.TaxId, e.Type, e.Specialties,
            e.StateLicensedFacilityType, e.OtherTypeDescription, e.Status,
            e.OrganizationId, e.Organization?.Name,
            e.ContactName, e.ContactRole, e.ContactEmail, e.ContactPhone)
        {
            CreatedAt = e.CreatedAt,
            UpdatedAt = e.UpdatedAt,
            CreatedByName = resolveName(e.CreatedBy)
        }).ToList();

        // The total count comes from the paged entity list, so it counts every filtered row, not
        // just the rows on this page.
        return new PaginatedList<EntityListItemDto>(dtoItems, paginated.TotalCount, pageNumber, pageSize);
    }

    /// <summary>
    /// Each non-blank text filter is trimmed and added as a substring condition. All the filters
    /// are combined with AND, on top of the scope filters and the search.
    /// </summary>
    private IQueryable<Entity> ApplyFilters(IQueryable<Entity> query, GetEntitiesQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterLegalName))
        {
            var v = request.FilterLegalName.Trim();
            query = query.Where(e => e.LegalName.Contains(v));
        }
        if (!string.IsNullOrWhiteSpace(request.FilterDba))
        {
            var v = request.FilterDba.Trim();
            // A row with a null Dba is excluded whenever a Dba filter is set.
            query = query.Where(e => e.Dba != null && e.Dba.Contains(v));
        }
        if (!string.IsNullOrWhiteSpace(request.FilterTaxId))
        {
            var v = request.FilterTaxId.Trim();
            query = query.Where(e => e.TaxId.Contains(v));
        }
        if (!string.IsNullOrWhiteSpace(request.FilterGroupNpi))
        {
            var v = request.FilterGroupNpi.Trim();
            query = query.Where(e => e.GroupNpi.Contains(v));
        }
        if (request.FilterType.HasValue)
            query = query.Where(e => e.Type == request.FilterType.Value);

        if (!string.IsNullOrWhiteSpace(request.FilterCreatedBy))
        {
            var v = request.FilterCreatedBy.Trim();
            // This user query is not run here. It stays a query and becomes part of the entity
            // query when that query executes. A user matches when their user name or email
            // contains the text.
            var userIds = _context.Users
                .Where(u => (u.UserName != null && u.UserName.Contains(v)) || u.Email.Contains(v))
                .Select(u => u.Id.ToString());
            query = query.Where(e => e.CreatedBy != null && userIds.Contains(e.CreatedBy));
        }

        if (request.FilterCreatedFrom.HasValue)
        {
            // Only the date part of the From value is used, so the range starts at midnight of
            // that day whatever time was sent.
            var from = request.FilterCreatedFrom.Value.Date;
            query = query.Where(e => e.CreatedAt >= from);
        }
        if (request.FilterCreatedTo.HasValue)
        {
            // The To day is inclusive: adding one day to its date and comparing with < covers
            // every time on that day, up to the next midnight.
            var toExclusive = request.FilterCreatedTo.Value.Date.AddDays(1);
            query = query.Where(e => e.CreatedAt < toExclusive);
        }

        return query;
    }

    /// <summary>
    /// Sort keys are matched case-sensitively. A null or unknown key falls back to ascending legal
    /// name, even when "desc" is requested.
    /// </summary>
    private IQueryable<Entity> ApplySort(IQueryable<Entity> query, string? sortBy, string? sortOrder)
    {
        // Any sortOrder other than "desc" in any casing, including null, gives an ascending sort.
        bool desc = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);

        // The id breaks ties, so rows with equal sort values keep one order across pages.
        return (sortBy switch
        {
            "legalName" => desc ? query.OrderByDescending(e => e.LegalName) : query.OrderBy(e => e.LegalName),
            "dba"       => desc ? query.OrderByDescending(e => e.Dba)       : query.OrderBy(e => e.Dba),
            "groupNpi"  => desc ? query.OrderByDescending(e => e.GroupNpi)  : query.OrderBy(e => e.GroupNpi),
            "taxId"     => desc ? query.OrderByDescending(e => e.TaxId)     : query.OrderBy(e => e.TaxId),
            "type"      => desc ? query.OrderByDescending(e => e.Type)      : query.OrderBy(e => e.Type),
            "status"    => desc ? query.OrderByDescending(e => e.Status)    : query.OrderBy(e => e.Status),
            "createdAt" => desc ? query.OrderByDescending(e => e.CreatedAt) : query.OrderBy(e => e.CreatedAt),
            "createdBy" => CreatedBySortHelper.OrderByCreatedByName(query, _context, desc),
            _ => query.OrderBy(e => e.LegalName)
        }).ThenBy(e => e.Id);
    }
}
