/*
 * Answers a paged list request for group provider plan participations. It builds an untracked EF
 * Core query, narrows it by optional id and active flags, then by one grid search term, then by
 * column filters, and then sorts it. All of these conditions are combined with AND. The page is
 * fetched from the database first. Only then are the created-by user ids on that page resolved to
 * display names, and each entity is turned into a list DTO.
 */
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.GroupProviderPlanParticipations.Queries.GetGroupProviderPlanParticipations;

public class GetGroupProviderPlanParticipationsQueryHandler : IRequestHandler<GetGroupProviderPlanParticipationsQuery, PaginatedList<GroupProviderPlanParticipationListItemDto>>
{
    private readonly IApplicationDbContext _context;

    public GetGroupProviderPlanParticipationsQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<GroupProviderPlanParticipationListItemDto>> Handle(
        GetGroupProviderPlanParticipationsQuery request,
        CancellationToken cancellationToken)
    {
        // The normalized page number and size, not the raw request values, are used both to fetch
        // the page and to label the returned list, so the two always agree.
        var (pageNumber, pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);
        // The query is read-only, so tracking is skipped. The includes load the names that the
        // in-memory DTO projection reads after paging, including the participation's own Payer and
        // the plan's payer.
        var query = _context.GroupProviderPlanParticipations
            .AsNoTracking()
            .Include(p => p.EntityProvider)
            .Include(p => p.Plan)
                .ThenInclude(pl => pl.Payer)
            .Include(p => p.Payer)
            .AsQueryable();

        // Each supplied id or flag adds its own Where, so supplying several narrows the result to
        // rows matching all of them.
        if (request.EntityProviderId.HasValue)
            query = query.Where(p => p.EntityProviderId == request.EntityProviderId.Value);
        if (request.PlanId.HasValue)
            query = query.Where(p => p.PlanId == request.PlanId.Value);
        if (request.IsActive.HasValue)
            query = query.Where(p => p.IsActive == request.IsActive.Value);

        // Grid search
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            // The trimmed term is used by every branch. EF Core translates string Contains on
            // columns into SQL, so case sensitivity follows the database collation.
            var s = request.Search.Trim();
            // A null, empty or unrecognized SearchField falls through to the default branch, which
            // searches several fields at once.
            var searchField = request.SearchField?.Trim();

            switch (searchField)
            {
                case "provider":
                    query = query.Where(p =>
                        (p.EntityProvider != null && p.EntityProvider.ProviderName.Contains(s)));
                    break;
                // The plan search also matches on the plan's payer name. That payer is reached
                // through Plan, not the participation's own Payer.
                case "plan":
                    query = query.Where(p =>
                        (p.Plan != null && p.Plan.PlanName.Contains(s)) ||
                        (p.Plan != null && p.Plan.PlanIdPrefix != null && p.Plan.PlanIdPrefix.Contains(s)) ||
                        (p.Plan != null && p.Plan.Payer != null && p.Plan.Payer.PayerName.Contains(s)));
                    break;
                case "participationStatus":
                {
                    // If no enum value matches the term, the query becomes empty instead of
                    // ignoring the search, so an unknown status returns zero rows.
                    var matching = Common.Helpers.GridSearchHelper.MatchEnum<ParticipationStatus>(s);
                    if (matching.Count > 0)
                        query = query.Where(p => matching.Contains(p.ParticipationStatus));
                    else
                        query = query.Where(_ => false);
                    break;
                }
                case "source":
                {
                    // Uses the same empty-on-no-match rule as the participation status branch,
                    // applied to the Source enum.
                    var matching = Common.Helpers.GridSearchHelper.MatchEnum<ParticipationSource>(s);
                    if (matching.Count > 0)
                        query = query.Where(p => matching.Contains(p.Source));
                    else
                        query = query.Where(_ => false);
                    break;
                }
                case "status":
                    // "active" is tested first because it is a substring of "inactive"; a term
                    // such as "act" or "tive" therefore matches active rows, while "in" or
                    // "inactive" reaches the inactive branch.
                    if ("active".Contains(s, StringComparison.OrdinalIgnoreCase))
                        query = query.Where(p => p.IsActive);
                    else if ("inactive".Contains(s, StringComparison.OrdinalIgnoreCase))
                        query = query.Where(p => !p.IsActive);
                    else
                        query = query.Where(_ => false);
                    break;
                case "createdBy":
                {
                    // The matched user ids are compared against the CreatedBy string column, so
                    // rows without a creator never match.
                    var userIds = Common.Helpers.GridSearchHelper.CreatedByUserIds(_context, s);
                    query = query.Where(p => p.CreatedBy != null && userIds.Contains(p.CreatedBy));
                    break;
                }
                default:
                {
                    // An empty field list means every field is searched. For example, a
                    // SearchFields value naming only "plan" sets fPlan and clears the other flags,
                    // so provider names are not checked.
                    var fields = Common.Helpers.GridSearchHelper.ParseSearchFields(request.SearchFields);

                    var fProvider = fields.Count == 0 || fields.Contains("provider");
                    var fPlan = fields.Count == 0 || fields.Contains("plan");
                    var fParticipationStatus = fields.Count == 0 || fields.Contains("participationStatus");
                    // Enum matches are computed only for enabled fields. A disabled field gets an
                    // empty collection, and its flag already excludes it from the predicate.
                    var statusMatches = fParticipationStatus ? Common.Helpers.GridSearchHelper.MatchEnum<ParticipationStatus>(s) : [];

                    var fSource = fields.Count == 0 || fields.Contains("source");
                    var sourceMatches = fSource ? Common.Helpers.GridSearchHelper.MatchEnum<ParticipationSource>(s) : [];

                    var fCreatedBy = fields.Count == 0 || fields.Contains("createdBy");
                    // ToList runs the user lookup here, and the resulting ids go into the main
                    // query as a list.
                    var createdByIds = fCreatedBy ? Common.Helpers.GridSearchHelper.CreatedByUserIds(_context, s).ToList() : [];

                    // A row passes if any enabled field matches. The flags are plain booleans
                    // captured from the request, so disabled alternatives evaluate to false.
                    query = query.Where(p =>
                        (fProvider && p.EntityProvider != null && p.EntityProvider.ProviderName.Contains(s)) ||
                        (fPlan && p.Plan != null && p.Plan.PlanName.Contains(s)) ||
                        (fPlan && p.Plan != null && p.Plan.PlanIdPrefix != null && p.Plan.PlanIdPrefix.Contains(s)) ||
                        (fPlan && p.Plan != null && p.Plan.Payer != null && p.Plan.Payer.PayerName.Contains(s)) ||
                        (fParticipationStatus && statusMatches.Contains(p.ParticipationStatus)) ||
                        (fSource && sourceMatches.Contains(p.Source)) ||
                        (fCreatedBy && p.CreatedBy != null && createdByIds.Contains(p.CreatedBy)));
                    break;
                }
            }
        }

        // Column filters
        query = ApplyFilters(query, request);

        // Sorting follows search and filters so that paging takes its slice from the fully
        // narrowed, ordered set.
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        // CreateAsync takes the requested page from the sorted query. The TotalCount it reports is
        // kept for the final list.
        var paged = await PaginatedList<GroupProviderPlanParticipation>.CreateAsync(query, pageNumber, pageSize, cancellationToken);

        // Resolve created-by display names
        var resolveName = await Common.Helpers.CreatedByNameResolver.BuildAsync(
            _context,
            paged.Items.Select(p => p.CreatedBy),
            cancellationToken);

        // The projection runs in memory over the loaded page. The plan display text combines plan
        // and payer: plan "Basic" with payer "Central" gives "Basic (Central)", a plan without a
        // payer gives "Basic", and no plan gives null.
        var dtos = paged.Items.Select(p => new GroupProviderPlanParticipationListItemDto(
            p.Id,
            p.EntityProviderId,
            p.PlanId,
            p.PayerId,
            p.Payer.PayerName,
            p.EntityProvider?.ProviderName,
            p.Plan?.PlanName,
            p.Plan?.Payer != null
                ? $"{p.Plan.PlanName} ({p.Plan.Payer.PayerName})"
                : p.Plan?.PlanName,
            p.ParticipationStatus,
            p.EffectiveFrom,
            p.EffectiveTo,
            p.Source,
            p.IsActive)
        {
            CreatedAt = p.CreatedAt,
            UpdatedAt = p.UpdatedAt,
            CreatedByName = resolveName(p.CreatedBy)
        }).ToList();

        // The DTO list is rebuilt with the entity page's total count and the normalized paging
        // values.
        return new PaginatedList<GroupProviderPlanParticipationListItemDto>(dtos, paged.TotalCount, pageNumber, pageSize);
    }

    /// <summary>
    /// Each column filter that is present adds an AND condition. Text filters are trimmed and
    /// matched with Contains, and blank text filters are ignored.
    /// </summary>
    private IQueryable<GroupProviderPlanParticipation> ApplyFilters(
        IQueryable<GroupProviderPlanParticipation> query,
        GetGroupProviderPlanParticipationsQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterProvider))
        {
            var v = request.FilterProvider.Trim();
            query = query.Where(p => p.EntityProvider != null && p.EntityProvider.ProviderName.Contains(v));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterPlan))
        {
            var v = request.FilterPlan.Trim();
            query = query.Where(p =>
                (p.Plan != null && p.Plan.PlanName.Contains(v)) ||
                (p.Plan != null && p.Plan.PlanIdPrefix != null && p.Plan.PlanIdPrefix.Contains(v)) ||
                (p.Plan != null && p.Plan.Payer != null && p.Plan.Payer.PayerName.Contains(v)));
        }

        if (request.FilterParticipationStatus.HasValue)
            query = query.Where(p => p.ParticipationStatus == request.FilterParticipationStatus.Value);

        // Lower date bounds drop the time of day and are inclusive from midnight of the given day.
        if (request.FilterEffectiveFromFrom.HasValue)
        {
            var from = request.FilterEffectiveFromFrom.Value.Date;
            query = query.Where(p => p.EffectiveFrom >= from);
        }

        if (request.FilterEffectiveFromTo.HasValue)
        {
            // Upper date bounds become an exclusive midnight of the following day, so the whole
            // given day is included. For example, a bound of 10 March 15:30 becomes "before 11
            // March 00:00", so a row dated 10 March 23:59 still passes.
            var toExclusive = request.FilterEffectiveFromTo.Value.Date.AddDays(1);
            query = query.Where(p => p.EffectiveFrom < toExclusive);
        }

        // EffectiveTo uses the same inclusive-lower and exclusive-next-day-upper pattern as
        // EffectiveFrom.
        if (request.FilterEffectiveToFrom.HasValue)
        {
            var from = request.FilterEffectiveToFrom.Value.Date;
            query = query.Where(p => p.EffectiveTo >= from);
        }

        if (request.FilterEffectiveToTo.HasValue)
        {
            var toExclusive = request.FilterEffectiveToTo.Value.Date.AddDays(1);
            query = query.Where(p => p.EffectiveTo < toExclusive);
        }

        if (request.FilterSource.HasValue)
            query = query.Where(p => p.Source == request.FilterSource.Value);

        if (!string.IsNullOrWhiteSpace(request.FilterCreatedBy))
        {
            var v = request.FilterCreatedBy.Trim();
            // userIds is left as an unexecuted query, so it is composed into the main query as a
            // subquery. The user Id is converted to a string to compare with the CreatedBy text.
            var userIds = _context.Users
                .Where(u => (u.UserName != null && u.UserName.Contains(v)) || u.Email.Contains(v))
                .Select(u => u.Id.ToString());
            query = query.Where(p => p.CreatedBy != null && userIds.Contains(p.CreatedBy));
        }

        // The creation date range follows the same whole-day rules as the effective date filters.
        if (request.FilterCreatedFrom.HasValue)
        {
            var from = request.FilterCreatedFrom.Value.Date;
            query = query.Where(p => p.CreatedAt >= from);
        }

        if (request.FilterCreatedTo.HasValue)
        {
            var toExclusive = request.FilterCreatedTo.Value.Date.AddDays(1);
            query = query.Where(p => p.CreatedAt < toExclusive);
        }

        return query;
    }

    private IQueryable<GroupProviderPlanParticipation> ApplySort(
        IQueryable<GroupProviderPlanParticipation> query,
        string? sortBy,
        string? sortOrder)
    {
        // Only "desc" in any letter case sorts descending. Null or any other value sorts
        // ascending.
        var desc = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);
        // sortBy is matched case-sensitively. A null or unrecognized key falls back to plan name,
        // then provider name. A missing navigation sorts as an empty string, which puts those rows
        // first in ascending order.
        return sortBy switch
        {
            "provider" => desc ? query.OrderByDescending(p => p.EntityProvider != null ? p.EntityProvider.ProviderName : "") : query.OrderBy(p => p.EntityProvider != null ? p.EntityProvider.ProviderName : ""),
            "plan" => desc ? query.OrderByDescending(p => p.Plan != null ? p.Plan.PlanName : "") : query.OrderBy(p => p.Plan != null ? p.Plan.PlanName : ""),
            "participationStatus" => desc ? query.OrderByDescending(p => p.ParticipationStatus) : query.OrderBy(p => p.ParticipationStatus),
            "effectiveFrom" => desc ? query.OrderByDescending(p => p.EffectiveFrom) : query.OrderBy(p => p.EffectiveFrom),
            "effectiveTo" => desc ? query.OrderByDescending(p => p.EffectiveTo) : query.OrderBy(p => p.EffectiveTo),
            "source" => desc ? query.OrderByDescending(p => p.Source) : query.OrderBy(p => p.Source),
            "status" => desc ? query.OrderByDescending(p => p.IsActive) : query.OrderBy(p => p.IsActive),
            "createdAt" => desc ? query.OrderByDescending(p => p.CreatedAt) : query.OrderBy(p => p.CreatedAt),
            "createdBy" => Common.Helpers.CreatedBySortHelper.OrderByCreatedByName(query, _context, desc),
            _ => query.OrderBy(p => p.Plan != null ? p.Plan.PlanName : "").ThenBy(p => p.EntityProvider != null ? p.EntityProvider.ProviderName : "")
        };
    }
}
