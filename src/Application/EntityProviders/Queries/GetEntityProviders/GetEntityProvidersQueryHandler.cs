/*
 * Builds one page of providers, each with the entities it is linked to, for a filterable and
 * sortable grid. Handle narrows a single read-only query in a fixed order: request-level filters
 * first, then the grid's global search, then the per-column filters in ApplyFilters, and finally
 * the order from ApplySort. Each step adds another Where, so all of them combine with AND. After
 * the page is loaded, creator identifiers from that page alone are turned into display names, and
 * each provider is projected to a list item.
 */
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityProviders.Queries.GetEntityProviders;

public class GetEntityProvidersQueryHandler
    : IRequestHandler<GetEntityProvidersQuery, PaginatedList<EntityProviderListItemDto>>
{
    private readonly IApplicationDbContext _context;

    public GetEntityProvidersQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<EntityProviderListItemDto>> Handle(
        GetEntityProvidersQuery request,
        CancellationToken cancellationToken)
    {
        // The normalized page number and size are used for the query and also reported back in the
        // result, so the page metadata always matches what was actually fetched.
        var (pageNumber, pageSize) = Common.Constants.PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        // The links and their entities are loaded eagerly because the projection at the end reads
        // each link's Entity.LegalName from memory after paging.
        var query = _context.EntityProviders
            .AsNoTracking()
            .Include(p => p.EntityLinks)
            .ThenInclude(l => l.Entity)
            .AsQueryable();

        // Request-level filters
        if (request.EntityId.HasValue)
            query = query.Where(p => p.EntityLinks.Any(l => l.EntityId == request.EntityId.Value));

        // Any over an empty collection is false, so a provider with no links at all passes this
        // exclusion filter.
        if (request.NotLinkedToEntityId.HasValue)
            query = query.Where(p => !p.EntityLinks.Any(l => l.EntityId == request.NotLinkedToEntityId.Value));

        if (request.IsActive.HasValue)
            query = query.Where(p => p.IsActive == request.IsActive.Value);

        // Grid global search
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            // The search text is trimmed once and reused by every branch, and every text
            // comparison is a substring match, so "123" matches an NPI of "1234567890".
            var s = request.Search.Trim();
            // Only an exact, case-sensitive key restricts the search to one column; a null or
            // unrecognized SearchField, such as "NPI", falls to the default branch.
            switch (request.SearchField?.Trim())
            {
                case "providerName": query = query.Where(p => p.ProviderName.Contains(s)); break;
                case "npi": query = query.Where(p => p.Npi.Contains(s)); break;
                case "ssn": query = query.Where(p => p.Ssn != null && p.Ssn.Contains(s)); break;
                case "providerType":
                    var matchingCredentials = GridSearchHelper.MatchEnum<ProviderCredential>(s);
                    // When the text matches no credential, Where(p => false) returns no rows
                    // instead of leaving the query unfiltered.
                    query = matchingCredentials.Count > 0 ? query.Where(p => matchingCredentials.Contains(p.Credential)) : query.Where(p => false);
                    break;
                case "primarySpecialty":
                    var matchingSpecialties = GridSearchHelper.MatchEnum<Specialty>(s);
                    query = matchingSpecialties.Count > 0 ? query.Where(p => p.PrimarySpecialty != null && matchingSpecialties.Contains(p.PrimarySpecialty.Value)) : query.Where(p => false);
                    break;
                case "status":
                    // The search text is tested against the fixed words, not against the column:
                    // "act" selects active providers and "inact" selects inactive ones. "ive" is
                    // contained in both words, but the active branch is checked first, so it wins.
                    if ("active".Contains(s, StringComparison.OrdinalIgnoreCase)) query = query.Where(p => p.IsActive);
                    else if ("inactive".Contains(s, StringComparison.OrdinalIgnoreCase)) query = query.Where(p => !p.IsActive);
                    else query = query.Where(p => false);
                    break;
                case "createdBy":
                    var userIds = GridSearchHelper.CreatedByUserIds(_context, s);
                    query = query.Where(p => p.CreatedBy != null && userIds.Contains(p.CreatedBy));
                    break;
                default:
                    var fields = GridSearchHelper.ParseSearchFields(request.SearchFields);
                    // An empty field list means every column takes part. A list that names only
                    // npi limits the search to the NPI column.
                    bool all = fields.Count == 0;
                    bool fProviderName = all || fields.Contains("providerName");
                    bool fNpi = all || fields.Contains("npi");
                    bool fProviderType = all || fields.Contains("providerType");
                    bool fPrimarySpecialty = all || fields.Contains("primarySpecialty");
                    bool fCreatedBy = all || fields.Contains("createdBy");
                    bool fStatus = all || fields.Contains("status");
                    // Lookups run only for selected columns. Unselected columns get empty lists,
                    // and their flag is false anyway, so their terms below can never match.
                    var credentialMatches = fProviderType ? GridSearchHelper.MatchEnum<ProviderCredential>(s) : new List<ProviderCredential>();
                    var specialtyMatches = fPrimarySpecialty ? GridSearchHelper.MatchEnum<Specialty>(s) : new List<Specialty>();
                    var createdByIds = fCreatedBy ? GridSearchHelper.CreatedByUserIds(_context, s).ToList() : new List<string>();
                    // Both flags can be true at once. For "a", both "active" and "inactive"
                    // contain it, so the status terms together match every provider.
                    bool statusActive = fStatus && "active".Contains(s, StringComparison.OrdinalIgnoreCase);
                    bool statusInactive = fStatus && "inactive".Contains(s, StringComparison.OrdinalIgnoreCase);
                    // The terms are joined with OR, so a provider is kept when any one selected
                    // column matches.
                    query = query.Where(p =>
                        (fProviderName && p.ProviderName.Contains(s))
                        || (fNpi && p.Npi.Contains(s))
                        || (fProviderType && credentialMatches.Contains(p.Credential))
                        || (fPrimarySpecialty && p.PrimarySpecialty != null && specialtyMatches.Contains(p.PrimarySpecialty.Value))
                        || (fCreatedBy && p.CreatedBy != null && createdByIds.Contains(p.CreatedBy))
                        || (statusActive && p.IsActive)
                        || (statusInactive && !p.IsActive));
                    break;
            }
        }

        // Column filters come after the search, so a row must pass both.
        query = ApplyFilters(query, request);
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        var paginated = await PaginatedList<Domain.Entities.EntityProvider>.CreateAsync(
            query, pageNumber, pageSize, cancellationToken);

        // Names are resolved only for creators on the current page, which bounds the lookup by the
        // page size. The result is a function that is called once for each item.
        var resolveName = await CreatedByNameResolver.BuildAsync(_context, paginated.Items.Select(p => p.CreatedBy), cancellationToken);

        return new PaginatedList<EntityProviderListItemDto>(
            paginated.Items.Select(p => new EntityProviderListItemDto(
                Id: p.Id,
                Entities: p.EntityLinks
                    .OrderBy(l => l.Entity.LegalName)
                    .Select(l => new EntityLinkDto(l.EntityId, l.Entity.LegalName))
                    .ToList(),
                ProviderName: p.ProviderName,
                Npi: p.Npi,
                Ssn: p.Ssn,
                Credential: p.Credential,
                ProviderType: p.ProviderType,
                PrimarySpecialty: p.PrimarySpecialty,
                IsActive: p.IsActive
            )
            {
                CreatedAt = p.CreatedAt,
                UpdatedAt = p.UpdatedAt,
                CreatedByName = resolveName(p.CreatedBy)
            }).ToList(),
            paginated.TotalCount,
            pageNumber,
            pageSize);
    }

    /// <summary>
    /// Each non-blank string filter or set value adds one AND condition, and string values are
    /// trimmed first. Blank filters add nothing.
    /// </summary>
    private IQueryable<EntityProvider> ApplyFilters(
        IQueryable<EntityProvider> query,
        GetEntityProvidersQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterProviderName))
        {
            var providerName = request.FilterProviderName.Trim();
            query = query.Where(p => p.ProviderName.Contains(providerName));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterNpi))
        {
            var npi = request.FilterNpi.Trim();
            query = query.Where(p => p.Npi.Contains(npi));
        }

        if (request.FilterProviderType.HasValue)
            query = query.Where(p => p.Credential == request.FilterProviderType.Value);

        if (request.FilterPrimarySpecialty.HasValue)
            query = query.Where(p => p.PrimarySpecialty == request.FilterPrimarySpecialty.Value);

        if (!string.IsNullOrWhiteSpace(request.FilterCreatedBy))
        {
            var createdByFilter = request.FilterCreatedBy.Trim();
            // The user query is never materialized, so EF Core composes it into the provider query
            // as a subquery. A user matches when either the user name or the email contains the
            // text, and the Id is converted to a string to compare it with CreatedBy.
            var userIds = _context.Users
                .Where(u => (u.UserName != null && u.UserName.Contains(createdByFilter)) || u.Email.Contains(createdByFilter))
                .Select(u => u.Id.ToString());

            query = query.Where(p => p.CreatedBy != null && userIds.Contains(p.CreatedBy));
        }

        if (request.FilterCreatedFrom.HasValue)
        {
            // Only the date part of the bound is kept, so a time sent with it is ignored.
            var from = request.FilterCreatedFrom.Value.Date;
            query = query.Where(p => p.CreatedAt >= from);
        }

        if (request.FilterCreatedTo.HasValue)
        {
            // The upper bound becomes midnight of the following day and is exclusive. A To date of
            // the 10th therefore keeps rows created at any time on the 10th.
            var toExclusive = request.FilterCreatedTo.Value.Date.AddDays(1);
            query = query.Where(p => p.CreatedAt < toExclusive);
        }

        return query;
    }

    private IQueryable<EntityProvider> ApplySort(
        IQueryable<EntityProvider> query,
        string? sortBy,
        string? sortOrder)
    {
        // Only "desc", in any letter case, sorts descending. Null, blank or any other value sorts
        // ascending.
        var descending = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);

        // Keys are matched case-sensitively. A null or unknown key falls back to provider name
        // ascending and ignores sortOrder, while createdBy passes the direction on to the helper.
        return sortBy switch
        {
            "providerName" => descending
                ? query.OrderByDescending(p => p.ProviderName)
                : query.OrderBy(p => p.ProviderName),
            "npi" => descending
                ? query.OrderByDescending(p => p.Npi)
                : query.OrderBy(p => p.Npi),
            "providerType" => descending
                ? query.OrderByDescending(p => p.Credential)
                : query.OrderBy(p => p.Credential),
            "primarySpecialty" => descending
                ? query.OrderByDescending(p => p.PrimarySpecialty)
                : query.OrderBy(p => p.PrimarySpecialty),
            "status" => descending
                ? query.OrderByDescending(p => p.IsActive)
                : query.OrderBy(p => p.IsActive),
            "createdAt" => descending
                ? query.OrderByDescending(p => p.CreatedAt)
                : query.OrderBy(p => p.CreatedAt),
            "createdBy" => CreatedBySortHelper.OrderByCreatedByName(query, _context, descending),
            _ => query.OrderBy(p => p.ProviderName)
        };
    }
}
