/*
 * Returns one page of facility plan participations for a grid, each row shaped as a list-item DTO.
 * Handle normalizes the paging values, then builds one read-only query with the related facility,
 * plan, plan payer and payer loaded. It narrows that query by exact ids, then by a free-text
 * search, then by ApplyFilters column filters, and orders it with ApplySort. Only then does the
 * database return a page. Creator names are resolved for that page alone before the rows are
 * projected. The injected context is the only state, used for the main query and the user lookups.
 */
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using MediatR;

namespace MeldaLix.Application.FacilityPlanParticipations.Queries.GetFacilityPlanParticipations;

public class GetFacilityPlanParticipationsQueryHandler
    : IRequestHandler<GetFacilityPlanParticipationsQuery, PaginatedList<FacilityPlanParticipationListItemDto>>
{
    private readonly IApplicationDbContext _context;

    public GetFacilityPlanParticipationsQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<FacilityPlanParticipationListItemDto>> Handle(
        GetFacilityPlanParticipationsQuery request,
        CancellationToken cancellationToken)
    {
        // The normalized values, not the raw request values, drive the database page and are
        // echoed back in the result.
        var (pageNumber, pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        // The DTO projection runs in memory after paging and reads the facility, plan, plan payer
        // and payer navigations from the loaded entities, so each must be included here.
        IQueryable<FacilityPlanParticipation> query = _context.FacilityPlanParticipations
            .AsNoTracking()
            .Include(p => p.Facility)
            .Include(p => p.Plan).ThenInclude(pl => pl.Payer)
            .Include(p => p.Payer);

        // Each supplied id or flag adds its own Where, so the conditions combine with AND.
        if (request.FacilityId.HasValue)
            query = query.Where(p => p.FacilityId == request.FacilityId.Value);
        if (request.PlanId.HasValue)
            query = query.Where(p => p.PlanId == request.PlanId.Value);
        if (request.IsActive.HasValue)
            query = query.Where(p => p.IsActive == request.IsActive.Value);

        // A blank search adds no condition. A null SearchField goes to the default case and
        // searches every field.
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var s = request.Search.Trim();
            var searchField = request.SearchField?.Trim();

            // Cases match exact, case-sensitive keys, and any other key gets the default all-field
            // search.
            switch (searchField)
            {
                case "facility":
                    query = query.Where(p => p.Facility != null && p.Facility.Name.Contains(s));
                    break;
                case "plan":
                    // Matches the plan's own payer name, not the participation's Payer, which only
                    // the default case searches.
                    query = query.Where(p =>
                        (p.Plan != null && p.Plan.PlanName.Contains(s)) ||
                        (p.Plan != null && p.Plan.PlanIdPrefix != null && p.Plan.PlanIdPrefix.Contains(s)) ||
                        (p.Plan != null && p.Plan.Payer != null && p.Plan.Payer.PayerName.Contains(s)));
                    break;
                case "participationStatus":
                {
                    var matching = GridSearchHelper.MatchEnum<Domain.Enums.ParticipationStatus>(s);
                    // An empty match list applies an always-false predicate, so an unrecognized
                    // term returns no rows instead of ignoring the filter.
                    if (matching.Count > 0)
                        query = query.Where(p => matching.Contains(p.ParticipationStatus));
                    else
                        query = query.Where(_ => false);
                    break;
                }
                case "source":
                {
                    var matching = GridSearchHelper.MatchEnum<Domain.Enums.ParticipationSource>(s);
                    if (matching.Count > 0)
                        query = query.Where(p => matching.Contains(p.Source));
                    else
                        query = query.Where(_ => false);
                    break;
                }
                case "status":
                    // Tests whether the term is a substring of the words themselves. "in" appears
                    // only in "inactive", so it selects inactive rows. "act" and "ive" appear in
                    // both words and fall to the active branch. "xyz" matches neither and returns
                    // nothing.
                    if ("inactive".Contains(s, StringComparison.OrdinalIgnoreCase) && !"active".Contains(s, StringComparison.OrdinalIgnoreCase))
                        query = query.Where(p => !p.IsActive);
                    else if ("active".Contains(s, StringComparison.OrdinalIgnoreCase))
                        query = query.Where(p => p.IsActive);
                    else
                        query = query.Where(_ => false);
                    break;
                case "createdBy":
                {
                    // This stays an unexecuted query and is composed as a subquery. Ids become
                    // strings because CreatedBy holds the id as text.
                    var userIds = _context.Users
                        .Where(u => (u.UserName != null && u.UserName.Contains(s)) || u.Email.Contains(s))
                        .Select(u => u.Id.ToString());
                    query = query.Where(p => p.CreatedBy != null && userIds.Contains(p.CreatedBy));
                    break;
                }
                default:
                {
                    // Unlike the single-field cases, empty enum or user-id lists just fail their
                    // own term, and the other OR branches still match.
                    var statusMatches = GridSearchHelper.MatchEnum<Domain.Enums.ParticipationStatus>(s);
                    var sourceMatches = GridSearchHelper.MatchEnum<Domain.Enums.ParticipationSource>(s);
                    var createdByIds = GridSearchHelper.CreatedByUserIds(_context, s);
                    query = query.Where(p =>
                        p.Payer.PayerName.Contains(s) ||
                        (p.Facility != null && p.Facility.Name.Contains(s)) ||
                        (p.Plan != null && p.Plan.PlanName.Contains(s)) ||
                        (p.Plan != null && p.Plan.PlanIdPrefix != null && p.Plan.PlanIdPrefix.Contains(s)) ||
                        (p.Plan != null && p.Plan.Payer != null && p.Plan.Payer.PayerName.Contains(s)) ||
                        statusMatches.Contains(p.ParticipationStatus) ||
                        sourceMatches.Contains(p.Source) ||
                        (p.CreatedBy != null && createdByIds.Contains(p.CreatedBy)));
                    break;
                }
            }
        }

        // Column filters come after the search and add further AND conditions.
        query = ApplyFilters(query, request);
        // Sorting comes after every filter so the page is cut from the final ordered set.
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        var paginated = await PaginatedList<FacilityPlanParticipation>.CreateAsync(query, pageNumber, pageSize, cancellationToken);
        // Builds one lookup from this page's CreatedBy values, and the projection calls it per
        // row.
        var resolveName = await CreatedByNameResolver.BuildAsync(_context, paginated.Items.Select(p => p.CreatedBy), cancellationToken);
        // Rebuilds the page around the DTOs, keeping the database total count and the normalized
        // paging values.
        return new PaginatedList<FacilityPlanParticipationListItemDto>(
            paginated.Items.Select(p => new FacilityPlanParticipationListItemDto(
                    p.Id,
                    p.FacilityId,
                    p.PlanId,
                    p.PayerId,
                    p.Payer.PayerName,
                    p.Facility?.Name,
                    p.Plan?.PlanName,
                    p.Plan?.Payer != null ? $"{p.Plan.PlanName} ({p.Plan.Payer.PayerName})" : p.Plan?.PlanName,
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
                .ToList(),
            paginated.TotalCount,
            pageNumber,
            pageSize);
    }

    /// <summary>
    /// Every supplied filter adds an independent Where, so all of them must hold. Blank strings and
    /// null values are skipped.
    /// </summary>
    private IQueryable<FacilityPlanParticipation> ApplyFilters(
        IQueryable<FacilityPlanParticipation> query,
        GetFacilityPlanParticipationsQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterFacility))
        {
            var v = request.FilterFacility.Trim();
            query = query.Where(p => p.Facility != null && p.Facility.Name.Contains(v));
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
        {
            var v = request.FilterParticipationStatus.Value;
            query = query.Where(p => p.ParticipationStatus == v);
        }

        if (request.FilterEffectiveFromFrom.HasValue)
        {
            // Lower bounds use the date part and are inclusive, so a time-of-day in the request
            // widens the range back to midnight.
            var from = request.FilterEffectiveFromFrom.Value.Date;
            query = query.Where(p => p.EffectiveFrom >= from);
        }

        if (request.FilterEffectiveFromTo.HasValue)
        {
            // Upper bounds become the next midnight, exclusive. A value of the 5th at 14:30
            // becomes "before midnight starting the 6th", so the whole 5th is included.
            var toExclusive = request.FilterEffectiveFromTo.Value.Date.AddDays(1);
            query = query.Where(p => p.EffectiveFrom < toExclusive);
        }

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
        {
            var v = request.FilterSource.Value;
            query = query.Where(p => p.Source == v);
        }

        if (!string.IsNullOrWhiteSpace(request.FilterCreatedBy))
        {
            var v = request.FilterCreatedBy.Trim();
            // The same username-or-email subquery as the createdBy search, built from the filter
            // text.
            var userIds = _context.Users
                .Where(u => (u.UserName != null && u.UserName.Contains(v)) || u.Email.Contains(v))
                .Select(u => u.Id.ToString());
            query = query.Where(p => p.CreatedBy != null && userIds.Contains(p.CreatedBy));
        }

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

    /// <summary>
    /// ApplySort always applies an OrderBy, so paging always cuts from an ordered query.
    /// </summary>
    private static IQueryable<FacilityPlanParticipation> ApplySort(
        IQueryable<FacilityPlanParticipation> query,
        string? sortBy,
        string? sortOrder)
    {
        // Only "desc" in any letter case sorts descending. Null or any other text sorts ascending.
        var desc = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);
        return sortBy switch
        {
            "facility" => desc ? query.OrderByDescending(p => p.Facility != null ? p.Facility.Name : "") : query.OrderBy(p => p.Facility != null ? p.Facility.Name : ""),
            "plan" => desc ? query.OrderByDescending(p => p.Plan != null ? p.Plan.PlanName : "") : query.OrderBy(p => p.Plan != null ? p.Plan.PlanName : ""),
            "participationStatus" => desc ? query.OrderByDescending(p => p.ParticipationStatus) : query.OrderBy(p => p.ParticipationStatus),
            "effectiveFrom" => desc ? query.OrderByDescending(p => p.EffectiveFrom) : query.OrderBy(p => p.EffectiveFrom),
            "effectiveTo" => desc ? query.OrderByDescending(p => p.EffectiveTo) : query.OrderBy(p => p.EffectiveTo),
            "source" => desc ? query.OrderByDescending(p => p.Source) : query.OrderBy(p => p.Source),
            "status" => desc ? query.OrderByDescending(p => p.IsActive) : query.OrderBy(p => p.IsActive),
            "createdAt" => desc ? query.OrderByDescending(p => p.CreatedAt) : query.OrderBy(p => p.CreatedAt),
            "createdBy" => desc ? query.OrderByDescending(p => p.CreatedBy) : query.OrderBy(p => p.CreatedBy),
            _ => query.OrderBy(p => p.Plan != null ? p.Plan.PlanName : "").ThenBy(p => p.Facility != null ? p.Facility.Name : "")
        };
    }
}
