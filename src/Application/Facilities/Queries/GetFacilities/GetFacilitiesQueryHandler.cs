/*
 * Answers a paged facility list request by building a no-tracking facility query with its linked
 * entity, narrowing it by optional organization, entity and active flag, then by a free-text
 * search, then by per-column filters, before sorting and paging it. Filters combine with AND,
 * while the multi-field search combines its fields with OR. After paging, creator names are
 * resolved in one batch for only the facilities on the page, and each facility is mapped to a list
 * item. The normalized page number and size are the ones echoed back in the result.
 */
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Facilities.Queries.GetFacilities;

public class GetFacilitiesQueryHandler : IRequestHandler<GetFacilitiesQuery, PaginatedList<FacilityListItemDto>>
{
    private readonly IApplicationDbContext _context;

    public GetFacilitiesQueryHandler(IApplicationDbContext context) => _context = context;

    public async Task<PaginatedList<FacilityListItemDto>> Handle(GetFacilitiesQuery request, CancellationToken cancellationToken)
    {
        (int pageNumber, int pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        // The Include loads the linked entity with each facility, because its legal name is read
        // again in memory when the page is mapped to list items.
        IQueryable<Domain.Entities.Facility> query = _context.Facilities
            .AsNoTracking()
            .Include(f => f.Entity)
            .AsQueryable();

        // Each of these three filters applies only when its value is present, so a null leaves
        // that dimension unrestricted.
        if (request.OrganizationId.HasValue)
            query = query.Where(f => f.OrganizationId == request.OrganizationId.Value);

        if (request.EntityId.HasValue)
            query = query.Where(f => f.EntityId == request.EntityId.Value);

        if (request.IsActive.HasValue)
            query = query.Where(f => f.IsActive == request.IsActive.Value);

        // The search is trimmed, and SearchField picks a single column; a null or unrecognized
        // field falls through to the multi-field default branch.
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            string s = request.Search.Trim();
            string? field = request.SearchField?.Trim();

            // Field names match exactly and case-sensitively, so "Name" would take the default
            // branch rather than the "name" case.
            switch (field)
            {
                case "name":
                    query = query.Where(f => f.Name.Contains(s));
                    break;
                case "facilityType":
                    query = query.Where(f => f.FacilityType.Contains(s));
                    break;
                case "physicalAddress":
                    query = query.Where(f =>
                        (f.AddressLine1 != null && f.AddressLine1.Contains(s)) ||
                        (f.AddressLine2 != null && f.AddressLine2.Contains(s)) ||
                        (f.ZipCode != null && f.ZipCode.Contains(s)));
                    break;
                case "linkedEntity":
                    query = query.Where(f => f.Entity.LegalName.Contains(s));
                    break;
                case "posCode":
                    query = query.Where(f => f.PosCode != null && f.PosCode.Contains(s));
                    break;
                case "status":
                    // The search text is tested as a substring of the words "active" and
                    // "inactive", ignoring case. For example, "in" matches only "inactive", so
                    // only inactive rows remain. "act" and "active" match both words, so no status
                    // condition is added. "xyz" matches neither, so the result is empty.
                    bool matchActive = "active".Contains(s, StringComparison.OrdinalIgnoreCase);
                    bool matchInactive = "inactive".Contains(s, StringComparison.OrdinalIgnoreCase);
                    if (matchActive && !matchInactive)
                        query = query.Where(f => f.IsActive);
                    else if (matchInactive && !matchActive)
                        query = query.Where(f => !f.IsActive);
                    else if (!matchActive && !matchInactive)
                        query = query.Where(f => false);
                    break;
                case "createdBy":
                    // The user ids stay a query rather than a list, so they are composed into the
                    // facility query instead of being fetched first.
                    IQueryable<string> userIds = GridSearchHelper.CreatedByUserIds(_context, s);
                    query = query.Where(f => f.CreatedBy != null && userIds.Contains(f.CreatedBy));
                    break;
                default:
                    // An empty set of selected fields means every field is searched.
                    HashSet<string> selectedFields = GridSearchHelper.ParseSearchFields(request.SearchFields);
                    bool none = selectedFields.Count == 0;
                    bool fName = none || selectedFields.Contains("name");
                    bool fFacilityType = none || selectedFields.Contains("facilityType");
                    bool fAddress = none || selectedFields.Contains("physicalAddress");
                    bool fLinkedEntity = none || selectedFields.Contains("linkedEntity");
                    bool fPosCode = none || selectedFields.Contains("posCode");
                    bool fStatus = none || selectedFields.Contains("status");
                    bool fCreatedBy = none || selectedFields.Contains("createdBy");
                    // The status matches are worked out in C# before the query, so the predicate
                    // only sees constant flags, with the same "active" and "inactive" overlap as
                    // the single-field case.
                    bool mActive = fStatus && "active".Contains(s, StringComparison.OrdinalIgnoreCase);
                    bool mInactive = fStatus && "inactive".Contains(s, StringComparison.OrdinalIgnoreCase);
                    // Unlike the single-field case, these ids are fetched immediately with ToList.
                    // That lookup is skipped entirely when the creator field is not selected.
                    var createdByIds = fCreatedBy ? GridSearchHelper.CreatedByUserIds(_context, s).ToList() : new List<string>();
                    // A facility matches when any enabled field contains the term. Disabled fields
                    // short-circuit to false through their flag.
                    query = query.Where(f =>
                        (fName && f.Name.Contains(s)) ||
                        (fFacilityType && f.FacilityType.Contains(s)) ||
                        (fAddress && f.AddressLine1 != null && f.AddressLine1.Contains(s)) ||
                        (fAddress && f.AddressLine2 != null && f.AddressLine2.Contains(s)) ||
                        (fAddress && f.ZipCode != null && f.ZipCode.Contains(s)) ||
                        (fPosCode && f.PosCode != null && f.PosCode.Contains(s)) ||
                        (fLinkedEntity && f.Entity.LegalName.Contains(s)) ||
                        (mActive && f.IsActive) ||
                        (mInactive && !f.IsActive) ||
                        (fCreatedBy && f.CreatedBy != null && createdByIds.Contains(f.CreatedBy)));
                    break;
            }
        }

        // Column filters apply after the search, so a row must pass both.
        query = ApplyFilters(query, request);
        // Sorting must come before paging, because the page is cut from the ordered query.
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        PaginatedList<Domain.Entities.Facility> pagedEntities = await PaginatedList<Domain.Entities.Facility>
            .CreateAsync(query, pageNumber, pageSize, cancellationToken);

        // Only the creators of facilities on the current page are resolved, which keeps the name
        // lookup bounded by the page size.
        Func<string, string?> resolveName = await CreatedByNameResolver.BuildAsync(
            _context, pagedEntities.Items.Select(f => f.CreatedBy), cancellationToken);

        // The total count comes from the entity page, so it reflects every filtered row and not
        // only the mapped items.
        return new PaginatedList<FacilityListItemDto>(
            pagedEntities.Items.Select(f => new FacilityListItemDto(
                f.Id,
                f.Name,
                f.FacilityType,
                f.AddressLine1,
                f.AddressLine2,
                f.ZipCode,
                f.EntityId,
                f.Entity.LegalName,
                f.PosCode,
                f.IsActive)
            {
                CreatedAt = f.CreatedAt,
                UpdatedAt = f.UpdatedAt,
                CreatedByName = resolveName(f.CreatedBy),
            }).ToList(),
            pagedEntities.TotalCount,
            pageNumber,
            pageSize);
    }

    /// <summary>
    /// Each non-blank filter is trimmed and adds an AND condition; null or whitespace filters are
    /// ignored.
    /// </summary>
    private IQueryable<Domain.Entities.Facility> ApplyFilters(
        IQueryable<Domain.Entities.Facility> query,
        GetFacilitiesQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterName))
        {
            string term = request.FilterName.Trim();
            query = query.Where(f => f.Name.Contains(term));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterFacilityType))
        {
            string term = request.FilterFacilityType.Trim();
            query = query.Where(f => f.FacilityType.Contains(term));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterAddress))
        {
            string term = request.FilterAddress.Trim();
            query = query.Where(f =>
                (f.AddressLine1 != null && f.AddressLine1.Contains(term)) ||
                (f.AddressLine2 != null && f.AddressLine2.Contains(term)) ||
                (f.ZipCode != null && f.ZipCode.Contains(term)));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterPosCode))
        {
            string term = request.FilterPosCode.Trim();
            query = query.Where(f => f.PosCode != null && f.PosCode.Contains(term));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterCreatedBy))
        {
            string term = request.FilterCreatedBy.Trim();
            // Creators are matched on user name or email, and ids are converted to strings to
            // compare with the string CreatedBy column.
            IQueryable<string> userIds = _context.Users
                .Where(u => (u.UserName != null && u.UserName.Contains(term)) || u.Email.Contains(term))
                .Select(u => u.Id.ToString());
            query = query.Where(f => f.CreatedBy != null && userIds.Contains(f.CreatedBy));
        }

        if (request.FilterCreatedFrom.HasValue)
        {
            // Truncating to the date makes the lower bound inclusive from midnight of that day.
            DateTime from = request.FilterCreatedFrom.Value.Date;
            query = query.Where(f => f.CreatedAt >= from);
        }

        if (request.FilterCreatedTo.HasValue)
        {
            // The upper bound is midnight of the following day and is compared strictly, so the
            // whole To day is included. For example, a To value of 15:30 on a given day becomes
            // midnight at the start of the next day.
            DateTime toExclusive = request.FilterCreatedTo.Value.Date.AddDays(1);
            query = query.Where(f => f.CreatedAt < toExclusive);
        }

        return query;
    }

    private IQueryable<Domain.Entities.Facility> ApplySort(
        IQueryable<Domain.Entities.Facility> query,
        string? sortBy,
        string? sortOrder)
    {
        // Descending applies only when the order is "desc" in any letter case; null or any other
        // value sorts ascending.
        bool desc = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);
        // Sort keys match case-sensitively. A null or unknown key sorts ascending by name and
        // ignores the requested direction. The address sort orders by line one, then line two,
        // then zip code.
        return sortBy switch
        {
            "name" => desc ? query.OrderByDescending(f => f.Name) : query.OrderBy(f => f.Name),
            "facilityType" => desc ? query.OrderByDescending(f => f.FacilityType) : query.OrderBy(f => f.FacilityType),
            "linkedEntity" => desc ? query.OrderByDescending(f => f.Entity.LegalName) : query.OrderBy(f => f.Entity.LegalName),
            "physicalAddress" => desc
                ? query.OrderByDescending(f => f.AddressLine1).ThenByDescending(f => f.AddressLine2).ThenByDescending(f => f.ZipCode)
                : query.OrderBy(f => f.AddressLine1).ThenBy(f => f.AddressLine2).ThenBy(f => f.ZipCode),
            "posCode" => desc ? query.OrderByDescending(f => f.PosCode) : query.OrderBy(f => f.PosCode),
            "status" => desc ? query.OrderByDescending(f => f.IsActive) : query.OrderBy(f => f.IsActive),
            "createdAt" => desc ? query.OrderByDescending(f => f.CreatedAt) : query.OrderBy(f => f.CreatedAt),
            "createdBy" => CreatedBySortHelper.OrderByCreatedByName(query, _context, desc),
            _ => query.OrderBy(f => f.Name)
        };
    }
}
