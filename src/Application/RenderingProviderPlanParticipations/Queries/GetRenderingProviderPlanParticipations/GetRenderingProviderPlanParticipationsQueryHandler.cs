/*
 * Returns one page of rendering-provider plan participations as list DTOs. The handler builds an
 * EF Core query, narrows it by ID and active flags, then by free-text search, then by the
 * per-column filters in ApplyFilters, and finally orders it in ApplySort. Filtering, sorting and
 * paging all stay on IQueryable, so they run in the database and only the requested page is
 * loaded. Creator display names are then looked up in one batch for the page's rows, and each row
 * is mapped to a DTO.
 */
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using MediatR;

namespace MeldaLix.Application.RenderingProviderPlanParticipations.Queries.GetRenderingProviderPlanParticipations;

public class GetRenderingProviderPlanParticipationsQueryHandler
    : IRequestHandler<GetRenderingProviderPlanParticipationsQuery, PaginatedList<RenderingProviderPlanParticipationListItemDto>>
{

    private readonly IApplicationDbContext _context;

    public GetRenderingProviderPlanParticipationsQueryHandler(IApplicationDbContext context) => _context = context;

    public async Task<PaginatedList<RenderingProviderPlanParticipationListItemDto>> Handle(
        GetRenderingProviderPlanParticipationsQuery request,
        CancellationToken cancellationToken)
    {
        // The returned list reports these normalized page values, not the raw request values.
        var (pageNumber, pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);
        // The query is read-only, so entities are not tracked. Payer, EntityProvider and Plan are
        // included because the DTO mapping below reads their names after the rows are loaded.
        var query = _context.RenderingProviderPlanParticipations
            .AsNoTracking()
            .Include(p => p.EntityProvider)
            .Include(p => p.Plan)
            .Include(p => p.Payer)
            .AsQueryable();

        // These three filters combine with AND, and a missing value leaves that column
        // unrestricted.
        if (request.EntityProviderId.HasValue)
            query = query.Where(p => p.EntityProviderId == request.EntityProviderId.Value);

        if (request.PlanId.HasValue)
            query = query.Where(p => p.PlanId == request.PlanId.Value);

        if (request.IsActive.HasValue)
            query = query.Where(p => p.IsActive == request.IsActive.Value);

        // Whitespace-only search text is ignored. Otherwise the text is trimmed and matched as a
        // substring or against enum names.
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var s = request.Search.Trim();
            var searchField = request.SearchField?.Trim();
            // SearchField picks a single column. A null or unrecognised value falls to the default
            // branch, which searches across the columns listed in SearchFields.
            switch (searchField)
            {
                case "provider": query = query.Where(p => p.EntityProvider.ProviderName.Contains(s)); break;
                case "plan": query = query.Where(p => p.Plan != null && p.Plan.PlanName.Contains(s)); break;
                case "participationStatus":
                    {
                        var matching = GridSearchHelper.MatchEnum<ParticipationStatus>(s);
                        // When the text matches no enum name, Where(p => false) returns an empty
                        // result rather than dropping the search.
                        query = matching.Count > 0 ? query.Where(p => matching.Contains(p.ParticipationStatus)) : query.Where(p => false);
                    }
                    break;
                case "source":
                    {
                        var matching = GridSearchHelper.MatchEnum<ParticipationSource>(s);
                        query = matching.Count > 0 ? query.Where(p => matching.Contains(p.Source)) : query.Where(p => false);
                    }
                    break;
                case "createdBy":
                    {
                        var userIds = GridSearchHelper.CreatedByUserIds(_context, s);
                        query = query.Where(p => p.CreatedBy != null && userIds.Contains(p.CreatedBy));
                    }
                    break;
                default:
                    {
                        // An empty field list means every column is searched. For example, if
                        // SearchFields names only "plan", fPlan is true and the other flags are
                        // false, so only PlanName and PlanIdPrefix are tested.
                        var fields = GridSearchHelper.ParseSearchFields(request.SearchFields);
                        var allFields = fields.Count == 0;
                        var fProvider = allFields || fields.Contains("provider");
                        var fPlan = allFields || fields.Contains("plan");
                        var fStatus = allFields || fields.Contains("participationStatus");
                        var fSource = allFields || fields.Contains("source");
                        var fCreatedBy = allFields || fields.Contains("createdBy");
                        var statusMatches = fStatus ? GridSearchHelper.MatchEnum<ParticipationStatus>(s) : new List<ParticipationStatus>();
                        var sourceMatches = fSource ? GridSearchHelper.MatchEnum<ParticipationSource>(s) : new List<ParticipationSource>();
                        // The user IDs are turned into a list here, so the combined predicate
                        // holds a plain collection.
                        var createdByIds = fCreatedBy ? GridSearchHelper.CreatedByUserIds(_context, s).ToList() : new List<string>();
                        // Each clause is guarded by its flag and the clauses are ORed, so a row
                        // matches if any selected column matches. Unlike the single-field "plan"
                        // case, this branch also matches the plan's PlanIdPrefix.
                        query = query.Where(p =>
                            (fProvider && p.EntityProvider.ProviderName.Contains(s)) ||
                            (fPlan && p.Plan != null && p.Plan.PlanName.Contains(s))
                            || (fPlan && p.Plan != null && p.Plan.PlanIdPrefix != null && p.Plan.PlanIdPrefix.Contains(s)) ||
                            (fStatus && statusMatches.Contains(p.ParticipationStatus)) || (fSource && sourceMatches.Contains(p.Source))
                            || (fCreatedBy && p.CreatedBy != null && createdByIds.Contains(p.CreatedBy)));
                    }
                    break;
            }
        }

        // Column filters are ANDed on top of any search result.
        query = ApplyFilters(query, request);
        // Ordering is applied before paging, so each page is a slice of the sorted sequence.
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        // Both the total count and the page rows come from the fully filtered query.
        var paginated = await PaginatedList<RenderingProviderPlanParticipation>.CreateAsync(query, pageNumber, pageSize, cancellationToken);

        // The name resolver is built only from this page's CreatedBy values.
        var resolveName = await CreatedByNameResolver.BuildAsync(_context, paginated.Items.Select(p => p.CreatedBy), cancellationToken);
        // The mapping runs in memory on the loaded page. A row without a plan maps to a null plan
        // name.
        var items = paginated.Items.Select(p => new RenderingProviderPlanParticipationListItemDto(
                p.Id,
                p.EntityProviderId,
                p.PlanId,
                p.PayerId,
                p.Payer.PayerName,
                p.EntityProvider.ProviderName,
                p.Plan?.PlanName,
                p.ParticipationStatus,
                p.EffectiveFrom,
                p.EffectiveTo,
                p.Source,
                p.IsActive)
            {
                CreatedAt = p.CreatedAt,
                UpdatedAt = p.UpdatedAt,
                CreatedByName = resolveName(p.CreatedBy)
            })
            .ToList();

        // The total count comes from the entity page, so the client can compute the page count for
        // the full filtered set.
        return new PaginatedList<RenderingProviderPlanParticipationListItemDto>(items, paginated.TotalCount, pageNumber, pageSize);
    }

    /// <summary>
    /// Every filter is optional, and the set ones combine with AND. Text filters are trimmed
    /// substring matches.
    /// </summary>
    private IQueryable<RenderingProviderPlanParticipation> ApplyFilters(
        IQueryable<RenderingProviderPlanParticipation> query,
        GetRenderingProviderPlanParticipationsQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterProvider))
        {
            var v = request.FilterProvider.Trim();
            query = query.Where(p => p.EntityProvider.ProviderName.Contains(v));
        }
        if (!string.IsNullOrWhiteSpace(request.FilterPlan))
        {
            var v = request.FilterPlan.Trim();
            query = query.Where(p => p.Plan != null && p.Plan.PlanName.Contains(v));
        }
        if (request.FilterParticipationStatus.HasValue)
            query = query.Where(p => p.ParticipationStatus == request.FilterParticipationStatus.Value);
        if (request.FilterSource.HasValue)
            query = query.Where(p => p.Source == request.FilterSource.Value);
        if (request.FilterEffectiveFromStart.HasValue)
        {
            // The start bound is inclusive from midnight of the given day. Any row whose
            // EffectiveFrom is null is excluded once either bound is set.
            var from = request.FilterEffectiveFromStart.Value.Date;
            query = query.Where(p => p.EffectiveFrom != null && p.EffectiveFrom >= from);
        }
        if (request.FilterEffectiveFromEnd.HasValue)
        {
            // The end bound covers the whole given day. A value at 15:30 on some day becomes
            // midnight of the next day, and rows must fall strictly before it.
            var toExclusive = request.FilterEffectiveFromEnd.Value.Date.AddDays(1);
            query = query.Where(p => p.EffectiveFrom != null && p.EffectiveFrom < toExclusive);
        }
        if (request.FilterEffectiveToStart.HasValue)
        {
            var from = request.FilterEffectiveToStart.Value.Date;
            query = query.Where(p => p.EffectiveTo != null && p.EffectiveTo >= from);
        }
        if (request.FilterEffectiveToEnd.HasValue)
        {
            var toExclusive = request.FilterEffectiveToEnd.Value.Date.AddDays(1);
            query = query.Where(p => p.EffectiveTo != null && p.EffectiveTo < toExclusive);
        }
        if (!string.IsNullOrWhiteSpace(request.FilterCreatedBy))
        {
            var v = request.FilterCreatedBy.Trim();
            // This subquery stays an IQueryable and is composed into the main query. It matches
            // users by user name or email, and IDs are compared as strings because CreatedBy holds
            // a string.
            var userIds = _context.Users
                .Where(u => (u.UserName != null && u.UserName.Contains(v)) || u.Email.Contains(v))
                .Select(u => u.Id.ToString());
            query = query.Where(p => p.CreatedBy != null && userIds.Contains(p.CreatedBy));
        }
        if (request.FilterCreatedFrom.HasValue)
        {
            var from = request.FilterCreatedFrom.Value.Date;
            // CreatedAt is compared without a null check, unlike the effective dates, and uses the
            // same inclusive-day rule.
            query = query.Where(p => p.CreatedAt >= from);
        }
        if (request.FilterCreatedTo.HasValue)
        {
            var toExclusive = request.FilterCreatedTo.Value.Date.AddDays(1);
            query = query.Where(p => p.CreatedAt < toExclusive);
        }
        return query;
    }



    /// <summary>
    /// The order is descending only when sortOrder equals "desc" ignoring case; any other value
    /// sorts ascending. The sortBy key is matched case-sensitively. A null or unknown key sorts by
    /// provider name, then plan name. A missing plan sorts as an empty name, so such rows come
    /// first when ascending. Sorting by "status" orders on IsActive, so inactive rows come before
    /// active ones when ascending.
    /// </summary>
    private IQueryable<RenderingProviderPlanParticipation> ApplySort(
        IQueryable<RenderingProviderPlanParticipation> query,
        string? sortBy,
        string? sortOrder)
    {
        var desc = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);
        return sortBy switch
        {
            "provider" => desc ? query.OrderByDescending(p => p.EntityProvider.ProviderName) : query.OrderBy(p => p.EntityProvider.ProviderName),
            "plan" => desc ? query.OrderByDescending(p => p.Plan != null ? p.Plan.PlanName : "") : query.OrderBy(p => p.Plan != null ? p.Plan.PlanName : ""),
            "participationStatus" => desc ? query.OrderByDescending(p => p.ParticipationStatus) : query.OrderBy(p => p.ParticipationStatus),
            "effectiveFrom" => desc ? query.OrderByDescending(p => p.EffectiveFrom) : query.OrderBy(p => p.EffectiveFrom),
            "effectiveTo" => desc ? query.OrderByDescending(p => p.EffectiveTo) : query.OrderBy(p => p.EffectiveTo),
            "source" => desc ? query.OrderByDescending(p => p.Source) : query.OrderBy(p => p.Source),
            "createdAt" => desc ? query.OrderByDescending(p => p.CreatedAt) : query.OrderBy(p => p.CreatedAt),
            "createdBy" => query.OrderByCreatedByName(_context, desc),
            "status" => desc ? query.OrderByDescending(p => p.IsActive) : query.OrderBy(p => p.IsActive),
            _ => query.OrderBy(p => p.EntityProvider.ProviderName).ThenBy(p => p.Plan != null ? p.Plan.PlanName : ""),
        };
    }
}
