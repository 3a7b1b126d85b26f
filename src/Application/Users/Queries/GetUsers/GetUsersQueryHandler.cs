/*
 * Lists users as a paged result for a grid. Handle builds one no-tracking EF Core query and
 * narrows it by organization and status. It then applies a free-text search, either on one named
 * field or across several, and the column filters in ApplyFilters. ApplySort orders the query
 * before paging. Only after the page is loaded are creator names resolved and entities projected
 * to UserListItemDto, so name lookups cover just the returned rows.
 */
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Users.Queries.GetUsers;

public class GetUsersQueryHandler : IRequestHandler<GetUsersQuery, PaginatedList<UserListItemDto>>
{
    /// <summary>
    /// This one context serves the main query and is also handed to the search and sort helpers.
    /// </summary>
    private readonly IApplicationDbContext _context;

    public GetUsersQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<UserListItemDto>> Handle(GetUsersQuery request, CancellationToken cancellationToken)
    {
        // The normalized page and size, not the raw request values, are used for paging and echoed
        // in the result, so the response reports what was actually applied.
        var (page, pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        // No tracking suits a read-only list; the includes load the organization, role and module
        // links that the projection reads after the query has run.
        var query = _context.Users
            .AsNoTracking()
            .Include(u => u.Organization)
            .Include(u => u.RoleEntity)
            .Include(u => u.UserModules)
            .ThenInclude(um => um.Module)
            .AsQueryable();

        if (request.OrganizationId.HasValue)
        {
            query = query.Where(u => u.OrganizationId == request.OrganizationId.Value);
        }

        if (request.Status.HasValue)
        {
            query = query.Where(u => u.Status == request.Status.Value);
        }

        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var s = request.Search.Trim();
            // The trimmed field name is matched case-sensitively; a null or unrecognized
            // SearchField falls through to the multi-field search in the default branch.
            switch (request.SearchField?.Trim())
            {
                case "userName":
                    query = query.Where(u => u.UserName.Contains(s));
                    break;
                case "email":
                    query = query.Where(u => u.Email.Contains(s));
                    break;
                case "roleName":
                    // The null check keeps users without a role out of role-name matches.
                    query = query.Where(u => u.RoleEntity != null && u.RoleEntity.Name.Contains(s));
                    break;
                case "moduleAccess":
                    query = query.Where(u => u.UserModules.Any(um => um.Module.Name.Contains(s)));
                    break;
                case "status":
                    var matchingStatuses = GridSearchHelper.MatchEnum<MeldaLix.Domain.Enums.UserStatus>(s);
                    // When the text matches no status, the always-false predicate yields an empty
                    // result instead of leaving the query unfiltered.
                    query = matchingStatuses.Count > 0
                        ? query.Where(u => matchingStatuses.Contains(u.Status))
                        : query.Where(u => false);
                    break;
                case "createdBy":
                    var userIds = GridSearchHelper.CreatedByUserIds(_context, s);
                    query = query.Where(u => u.CreatedBy != null && userIds.Contains(u.CreatedBy));
                    break;
                default:
                    // With no parsed SearchFields every field is searched; otherwise only the
                    // listed ones are. For example, SearchFields naming just email and status set
                    // only fEmail and fStatus.
                    var fields = GridSearchHelper.ParseSearchFields(request.SearchFields);
                    var unrestricted = fields.Count == 0;
                    var fUserName = unrestricted || fields.Contains("userName");
                    var fEmail = unrestricted || fields.Contains("email");
                    var fRoleName = unrestricted || fields.Contains("roleName");
                    var fModuleAccess = unrestricted || fields.Contains("moduleAccess");
                    var fStatus = unrestricted || fields.Contains("status");
                    var fCreatedBy = unrestricted || fields.Contains("createdBy");

                    // Status matches and creator ids are computed only for enabled fields;
                    // disabled ones get empty lists so the predicate below still has something to
                    // capture.
                    var statusMatches = fStatus
                        ? GridSearchHelper.MatchEnum<MeldaLix.Domain.Enums.UserStatus>(s)
                        : new List<MeldaLix.Domain.Enums.UserStatus>();
                    var createdByIds = fCreatedBy
                        ? GridSearchHelper.CreatedByUserIds(_context, s).ToList()
                        : new List<string>();

                    // The flags are captured values, so each disabled clause is simply false; the
                    // clauses are ORed, so a hit in any enabled field keeps the user.
                    query = query.Where(u =>
                        (fUserName && u.UserName.Contains(s))
                        || (fEmail && u.Email.Contains(s))
                        || (fRoleName && u.RoleEntity != null && u.RoleEntity.Name.Contains(s))
                        || (fModuleAccess && u.UserModules.Any(um => um.Module.Name.Contains(s)))
                        || (fStatus && statusMatches.Contains(u.Status))
                        || (fCreatedBy && u.CreatedBy != null && createdByIds.Contains(u.CreatedBy)));
                    break;
            }
        }

        // Column filters are ANDed on top of the search, so a row must satisfy both.
        query = ApplyFilters(query, request);
        // Sorting comes before paging so the page is cut from a defined order.
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        // Paging runs on the fully composed query, giving this page's entities plus the total
        // count of all matching rows.
        var entityPage = await PaginatedList<User>.CreateAsync(query, page, pageSize, cancellationToken);
        // Creator names are looked up only for the CreatedBy values on this page, and the returned
        // function maps each value to a name during projection.
        var resolveName = await CreatedByNameResolver.BuildAsync(_context, entityPage.Items.Select(u => u.CreatedBy), cancellationToken);

        return new PaginatedList<UserListItemDto>(
            entityPage.Items.Select(u => new UserListItemDto(
                u.Id,
                u.UserName,
                u.Email,
                u.OrganizationId,
                u.Organization?.Name,
                u.RoleId,
                u.RoleEntity?.Name,
                u.UserModules.Select(um => um.ModuleId).ToList(),
                u.Status){
                CreatedAt = u.CreatedAt,
                UpdatedAt = u.UpdatedAt,
                CreatedByName = resolveName(u.CreatedBy),
            }).ToList(),
            entityPage.TotalCount,
            page,
            pageSize);
    }

    /// <summary>
    /// Each filter applies only when its request value is present and not blank; text filters trim
    /// the value and match by substring, and all filters combine with AND.
    /// </summary>
    private IQueryable<User> ApplyFilters(IQueryable<User> query, GetUsersQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterUserName))
        {
            var value = request.FilterUserName.Trim();
            query = query.Where(u => u.UserName.Contains(value));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterEmail))
        {
            var value = request.FilterEmail.Trim();
            query = query.Where(u => u.Email.Contains(value));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterRoleName))
        {
            var value = request.FilterRoleName.Trim();
            query = query.Where(u => u.RoleEntity != null && u.RoleEntity.Name.Contains(value));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterModuleIds))
        {
            // Split drops empty entries and trims the rest, and entries that are not valid Guids
            // are discarded; for example, one valid Guid, one blank entry and the text abc yield a
            // list of one id.
            var moduleIds = request.FilterModuleIds
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(x => Guid.TryParse(x, out var id) ? id : (Guid?)null)
                .Where(g => g.HasValue)
                .Select(g => g!.Value)
                .ToList();

            // If no entry parses, the module filter is skipped entirely rather than matching
            // nothing.
            if (moduleIds.Count > 0)
            {
                query = query.Where(u => u.UserModules.Any(um => moduleIds.Contains(um.ModuleId)));
            }
        }

        if (request.FilterMfaStatus.HasValue)
        {
            query = query.Where(u => u.IsAdmin2FaConfigured == request.FilterMfaStatus.Value);
        }

        if (!string.IsNullOrWhiteSpace(request.FilterCreatedBy))
        {
            var value = request.FilterCreatedBy.Trim();
            // This stays an IQueryable, so the creator lookup becomes a subquery of the main query
            // instead of a separate load; Id is turned into a string because CreatedBy is compared
            // as text.
            var userIds = _context.Users
                .Where(cu => cu.UserName.Contains(value) || cu.Email.Contains(value))
                .Select(cu => cu.Id.ToString());
            query = query.Where(u => u.CreatedBy != null && userIds.Contains(u.CreatedBy));
        }

        if (request.FilterCreatedFrom.HasValue)
        {
            // The From date is truncated to midnight so the whole first day is included.
            var from = request.FilterCreatedFrom.Value.Date;
            query = query.Where(u => u.CreatedAt >= from);
        }

        if (request.FilterCreatedTo.HasValue)
        {
            // The To date becomes an exclusive bound at the start of the next day, so a To value
            // of 3:30 pm still includes users created later that same day.
            var toExclusive = request.FilterCreatedTo.Value.Date.AddDays(1);
            query = query.Where(u => u.CreatedAt < toExclusive);
        }

        return query;
    }

    private IQueryable<User> ApplySort(IQueryable<User> query, string? sortBy, string? sortOrder)
    {
        // Any sortOrder other than desc, compared ignoring case, sorts ascending, including null.
        var desc = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);

        // Sort keys are matched case-sensitively, and a null or unknown key falls back to
        // ascending user name. The moduleAccess key orders by each user's alphabetically first
        // module name and breaks ties by module count.
        return sortBy switch
        {
            "userName" => desc ? query.OrderByDescending(u => u.UserName) : query.OrderBy(u => u.UserName),
            "email" => desc ? query.OrderByDescending(u => u.Email) : query.OrderBy(u => u.Email),
            "roleName" => desc ? query.OrderByDescending(u => u.RoleEntity != null ? u.RoleEntity.Name : null) : query.OrderBy(u => u.RoleEntity != null ? u.RoleEntity.Name : null),
            "mfaStatus" => desc ? query.OrderByDescending(u => u.IsAdmin2FaConfigured) : query.OrderBy(u => u.IsAdmin2FaConfigured),
            "moduleAccess" => desc ? query.OrderByDescending(u => u.UserModules.Select(um => um.Module.Name).OrderBy(n => n).FirstOrDefault()).ThenByDescending(u => u.UserModules.Count) : query.OrderBy(u => u.UserModules.Select(um => um.Module.Name).OrderBy(n => n).FirstOrDefault()).ThenBy(u => u.UserModules.Count),
            "status" => desc ? query.OrderByDescending(u => u.Status) : query.OrderBy(u => u.Status),
            "createdAt" => desc ? query.OrderByDescending(u => u.CreatedAt) : query.OrderBy(u => u.CreatedAt),
            "createdBy" => CreatedBySortHelper.OrderByCreatedByName(query, _context, desc),
            _ => query.OrderBy(u => u.UserName)
        };
    }
}
