/*
 * Serves one page of entity locations for a list view, narrowed by entity links, an active flag,
 * free-text search and per-column filters, then sorted. Handle builds a single untracked EF Core
 * query and adds conditions in a fixed order: link and active filters, the search switch,
 * ApplyFilters, then ApplySort. Only then is the page fetched, so paging runs on the fully
 * filtered and ordered query. Creator names are resolved once for the fetched rows, and each row
 * is projected in memory into a list DTO.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityLocations.Queries.GetEntityLocations;

/// <summary>
/// Handles <see cref="GetEntityLocationsQuery"/>: returns one page of entity locations,
/// sorted + filtered, with their linked entities materialized.
/// </summary>
public class GetEntityLocationsQueryHandler
    : IRequestHandler<GetEntityLocationsQuery, PaginatedList<EntityLocationListItemDto>>
{
    /// <summary>
    /// Database context shared by Handle and both helpers; ApplyFilters and the createdBy sort also
    /// read its Users set.
    /// </summary>
    private readonly IApplicationDbContext _context;

    public GetEntityLocationsQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Queries <c>EntityLocations</c> with optional sorting/pagination/filter inputs.
    /// Filter and search clauses compose with AND via the <see cref="GetEntityLocationsQuery"/>
    /// parameters. Returns <see cref="PaginatedList{EntityLocationListItemDto}"/>.
    /// The entity-link filters: <c>EntityId</c> returns only locations linked to that entity;
    /// <c>NotLinkedToEntityId</c> excludes locations linked to that entity.
    /// </summary>
    /// <param name="request">Contains pagination, sorting, filtering, and search inputs.</param>
    /// <param name="cancellationToken">Token to cancel the long-running query.</param>
    /// <returns>A page of <see cref="EntityLocationListItemDto"/> with related entities materialized.</returns>
    public async Task<PaginatedList<EntityLocationListItemDto>> Handle(
        GetEntityLocationsQuery request,
        CancellationToken cancellationToken)
    {
        // The normalized values are used for both the fetch and the returned page metadata, so the
        // response reports what was actually applied rather than the raw request.
        var (normalizedPage, normalizedPageSize) = PaginationDefaults.Normalize(
            request.PageNumber,
            request.PageSize);

        // Links and their entities are eagerly loaded because the in-memory projection below reads
        // el.Entity.LegalName after the query has run.
        IQueryable<Domain.Entities.EntityLocation> query = _context.EntityLocations.AsNoTracking()
            .Include(l => l.EntityLinks)
                .ThenInclude(el => el.Entity);

        // Entity-link filters (composed with AND alongside the AND helpers below).
        if (request.EntityId.HasValue)
        {
            // If EntityId and NotLinkedToEntityId carry the same id, these two conditions
            // contradict each other and the result is empty.
            query = query.Where(l => l.EntityLinks.Any(el => el.EntityId == request.EntityId.Value));
        }
        if (request.NotLinkedToEntityId.HasValue)
        {
            query = query.Where(l => !l.EntityLinks.Any(el => el.EntityId == request.NotLinkedToEntityId.Value));
        }
        if (request.IsActive.HasValue)
        {
            query = query.Where(l => l.IsActive == request.IsActive.Value);
        }

        // A null, empty or whitespace-only search skips this whole block; otherwise both the field
        // name and the value are trimmed before use.
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var searchField = request.SearchField?.Trim();
            var searchValue = request.Search.Trim();

            // A null or unrecognized SearchField falls through to the default branch, which
            // searches several columns at once.
            switch (searchField)
            {
                case "locationName":
                    query = query.Where(l => l.LocationName.Contains(searchValue));
                    break;
                case "physicalAddress":
                    query = query.Where(l => l.PhysicalAddress != null && l.PhysicalAddress.Contains(searchValue));
                    break;
                case "posCode":
                    query = query.Where(l => l.PosCode != null && l.PosCode.Contains(searchValue));
                    break;
                case "locationType":
                    var matchingTypes = GridSearchHelper.MatchEnum<LocationType>(searchValue);
                    // No matching enum names means no row can match, so an always-false condition
                    // gives an empty result instead of dropping the search.
                    query = matchingTypes.Count > 0
                        ? query.Where(l => matchingTypes.Contains(l.LocationType))
                        : query.Where(_ => false);
                    break;
                case "status":
                    // Each flag is true when the search text is a substring of the word. For
                    // example, "in" matches only "inactive", and "x" matches neither. "act" or
                    // "active" matches both, because "active" is contained in "inactive".
                    var matchesActive = "active".Contains(searchValue, StringComparison.OrdinalIgnoreCase);
                    var matchesInactive = "inactive".Contains(searchValue, StringComparison.OrdinalIgnoreCase);
                    // When both words match, none of the branches runs and no status condition is
                    // added.
                    if (matchesActive && !matchesInactive)
                    {
                        query = query.Where(l => l.IsActive);
                    }
                    else if (matchesInactive && !matchesActive)
                    {
                        query = query.Where(l => !l.IsActive);
                    }
                    else if (!matchesActive && !matchesInactive)
                    {
                        query = query.Where(_ => false);
                    }
                    break;
                case "createdBy":
                    // Unlike the default branch, the ids here are not materialized with ToList.
                    var userIds = GridSearchHelper.CreatedByUserIds(_context, searchValue);
                    query = query.Where(l => l.CreatedBy != null && userIds.Contains(l.CreatedBy));
                    break;
                default:
                    // An empty list of parsed fields means every searchable column takes part.
                    var searchFields = GridSearchHelper.ParseSearchFields(request.SearchFields);
                    var allFields = searchFields.Count == 0;
                    var includeLocationName = allFields || searchFields.Contains("locationName");
                    var includeLocationType = allFields || searchFields.Contains("locationType");
                    var includePosCode = allFields || searchFields.Contains("posCode");
                    var includePhysicalAddress = allFields || searchFields.Contains("physicalAddress");
                    var includeStatus = allFields || searchFields.Contains("status");
                    var includeCreatedBy = allFields || searchFields.Contains("createdBy");
                    // Enum matches and creator ids are worked out before the Where clause, so the
                    // lambda only captures plain values and collections. Columns that are not
                    // selected get empty collections.
                    var locationTypeMatches = includeLocationType
                        ? GridSearchHelper.MatchEnum<LocationType>(searchValue)
                        : [];
                    // ToList runs the user lookup immediately, before the main query executes.
                    var createdByIds = includeCreatedBy
                        ? GridSearchHelper.CreatedByUserIds(_context, searchValue).ToList()
                        : [];
                    var wantActive = includeStatus
                        && "active".Contains(searchValue, StringComparison.OrdinalIgnoreCase);
                    var wantInactive = includeStatus
                        && "inactive".Contains(searchValue, StringComparison.OrdinalIgnoreCase);
                    // The selected columns are combined with OR. A row passes if any one included
                    // column matches, and the include flags switch off the columns that were not
                    // requested.
                    query = query.Where(l =>
                        (includeLocationName && l.LocationName.Contains(searchValue))
                        || (includePhysicalAddress && l.PhysicalAddress != null && l.PhysicalAddress.Contains(searchValue))
                        || (includePosCode && l.PosCode != null && l.PosCode.Contains(searchValue))
                        || (includeLocationType && locationTypeMatches.Contains(l.LocationType))
                        || (wantActive && l.IsActive)
                        || (wantInactive && !l.IsActive)
                        || (includeCreatedBy && l.CreatedBy != null && createdByIds.Contains(l.CreatedBy)));
                    break;
            }
        }

        // Column filters are added on top of the search with AND, and must come before sorting and
        // paging so they narrow the rows being paged.
        query = ApplyFilters(query, request);
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        // Fetches only the requested page of EntityLocation entities, together with the total
        // count that the returned list reports.
        var page = await PaginatedList<Domain.Entities.EntityLocation>.CreateAsync(
            query, normalizedPage, normalizedPageSize, cancellationToken);

        // Creator names are resolved for the current page's CreatedBy values only, giving a lookup
        // delegate that the projection calls once per row.
        var resolveName = await CreatedByNameResolver.BuildAsync(
            _context, page.Items.Select(l => l.CreatedBy), cancellationToken);

        // The projection runs in memory on the fetched entities. Each location's linked entities
        // are ordered by legal name before being turned into EntityLinkDto items.
        return new PaginatedList<EntityLocationListItemDto>(
            page.Items.Select(l => new EntityLocationListItemDto(
                l.Id,
                l.EntityLinks
                    .OrderBy(el => el.Entity.LegalName)
                    .Select(el => new EntityLinkDto(el.EntityId, el.Entity.LegalName))
                    .ToList(),
                l.LocationName,
                l.LocationType,
                l.PhysicalAddress,
                l.PosCode,
                l.IsActive)
            {
                CreatedAt = l.CreatedAt,
                UpdatedAt = l.UpdatedAt,
                CreatedByName = resolveName(l.CreatedBy),
            }).ToList(),
            page.TotalCount,
            normalizedPage,
            normalizedPageSize);
    }

    /// <summary>
    /// Adds each column filter that has a value. Text filters are trimmed and matched as
    /// substrings, and all filters combine with AND.
    /// </summary>
    private IQueryable<Domain.Entities.EntityLocation> ApplyFilters(
        IQueryable<Domain.Entities.EntityLocation> query,
        GetEntityLocationsQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterLocationName))
        {
            var v = request.FilterLocationName.Trim();
            query = query.Where(l => l.LocationName.Contains(v));
        }

        if (request.FilterLocationType.HasValue)
        {
            query = query.Where(l => l.LocationType == request.FilterLocationType.Value);
        }

        if (!string.IsNullOrWhiteSpace(request.FilterPosCode))
        {
            var v = request.FilterPosCode.Trim();
            query = query.Where(l => l.PosCode != null && l.PosCode.Contains(v));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterPhysicalAddress))
        {
            var v = request.FilterPhysicalAddress.Trim();
            query = query.Where(l => l.PhysicalAddress != null && l.PhysicalAddress.Contains(v));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterCreatedBy))
        {
            var v = request.FilterCreatedBy.Trim();
            // Users are matched by a substring of their user name or email. Because this stays an
            // IQueryable, it is composed into the main query as a subquery instead of being loaded
            // first.
            var userIds = _context.Users
                .Where(u => (u.UserName != null && u.UserName.Contains(v)) || u.Email.Contains(v))
                .Select(u => u.Id.ToString());
            // CreatedBy is stored as a string, so user ids are converted with ToString before they
            // are compared.
            query = query.Where(l => l.CreatedBy != null && userIds.Contains(l.CreatedBy));
        }

        if (request.FilterCreatedFrom.HasValue)
        {
            // Truncating to the date makes the lower bound start at midnight of the chosen day,
            // inclusive.
            var from = request.FilterCreatedFrom.Value.Date;
            query = query.Where(l => l.CreatedAt >= from);
        }
        if (request.FilterCreatedTo.HasValue)
        {
            // The upper bound is midnight at the start of the following day, used exclusively. A
            // To value of day D at 14:00 therefore still includes rows created later on day D.
            var toExclusive = request.FilterCreatedTo.Value.Date.AddDays(1);
            query = query.Where(l => l.CreatedAt < toExclusive);
        }

        return query;
    }

    /// <summary>
    /// Orders by one column chosen by a case-sensitive name match. Any unknown or null sortBy falls
    /// back to ascending location name.
    /// </summary>
    private IQueryable<Domain.Entities.EntityLocation> ApplySort(
        IQueryable<Domain.Entities.EntityLocation> query,
        string? sortBy,
        string? sortOrder)
    {
        // Descending applies only when sortOrder equals "desc" ignoring case; any other value,
        // including null, sorts ascending.
        var desc = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);

        // For the bool status column, ascending order puts inactive (false) rows before active
        // ones.
        return sortBy switch
        {
            "locationName" when desc => query.OrderByDescending(l => l.LocationName),
            "locationName" => query.OrderBy(l => l.LocationName),

            "locationType" when desc => query.OrderByDescending(l => l.LocationType),
            "locationType" => query.OrderBy(l => l.LocationType),

            "posCode" when desc => query.OrderByDescending(l => l.PosCode),
            "posCode" => query.OrderBy(l => l.PosCode),

            "physicalAddress" when desc => query.OrderByDescending(l => l.PhysicalAddress),
            "physicalAddress" => query.OrderBy(l => l.PhysicalAddress),

            "status" when desc => query.OrderByDescending(l => l.IsActive),
            "status" => query.OrderBy(l => l.IsActive),

            "createdAt" when desc => query.OrderByDescending(l => l.CreatedAt),
            "createdAt" => query.OrderBy(l => l.CreatedAt),

            // Created by sorts by user name rather than the raw GUID id.
            "createdBy" => query.OrderByCreatedByName(_context, desc),

            _ => query.OrderBy(l => l.LocationName),
        };
    }
}
