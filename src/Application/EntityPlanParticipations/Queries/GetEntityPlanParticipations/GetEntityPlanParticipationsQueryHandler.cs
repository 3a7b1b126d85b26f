/*
 * Builds one page of entity-plan participation list rows from the database for a grid view. Handle
 * composes a single no-tracking query: equality filters from the request, then an optional
 * free-text search, then per-column filters from ApplyFilters, then ordering from ApplySort, all
 * combined with AND. Only after paging runs are the loaded entities mapped to DTOs, with creator
 * names looked up in one batch for that page. The mapping reads the loaded navigations, so the
 * includes and the paging step must come before it.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityPlanParticipations.Queries.GetEntityPlanParticipations;

public class GetEntityPlanParticipationsQueryHandler : IRequestHandler<GetEntityPlanParticipationsQuery, PaginatedList<EntityPlanParticipationListItemDto>>
{
    private readonly IApplicationDbContext _context;

    public GetEntityPlanParticipationsQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<EntityPlanParticipationListItemDto>> Handle(GetEntityPlanParticipationsQuery request, CancellationToken cancellationToken)
    {
        // The normalized page number and size are used both for fetching and for the returned
        // list, so the reported page always matches what was fetched.
        var (pageNumber, pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);
        // The DTO mapping below reads Entity, Plan, Plan.Payer and Payer from materialized
        // entities, so each of them must be loaded here.
        var query = _context.EntityPlanParticipations
            .AsNoTracking()
            .Include(p => p.Entity)
            .Include(p => p.Plan)
            .ThenInclude(pl => pl.Payer)
            .Include(p => p.Payer)
            .AsQueryable();

        // Each supplied id or flag narrows the result; a null value leaves that criterion out
        // entirely.
        if (request.EntityId.HasValue)
            query = query.Where(p => p.EntityId == request.EntityId.Value);
        if (request.PlanId.HasValue)
            query = query.Where(p => p.PlanId == request.PlanId.Value);
        if (request.IsActive.HasValue)
            query = query.Where(p => p.IsActive == request.IsActive.Value);
        // Search runs only for non-blank text, and the text is trimmed. A null or unknown
        // SearchField falls to the default case, which matches across every searchable column.
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var s = request.Search.Trim();
            var searchField = request.SearchField?.Trim();
            switch (searchField)
            {
                case "entity":
                    query = query.Where(p => p.Entity != null && (p.Entity.LegalName.Contains(s) || (p.Entity.Dba != null && p.Entity.Dba.Contains(s))));
                    break;
                case "plan":
                    query = query.Where(p => (p.Plan != null && p.Plan.PlanName.Contains(s)) || (p.Plan != null && p.Plan.PlanIdPrefix != null && p.Plan.PlanIdPrefix.Contains(s)) || (p.Plan != null && p.Plan.Payer != null && p.Plan.Payer.PayerName.Contains(s)));
                    break;
                case "participationStatus":
                    var participationStatusMatches = GridSearchHelper.MatchEnum<ParticipationStatus>(s);
                    // When the text matches no enum value, the query is forced empty; otherwise
                    // the search would silently return every row.
                    query = participationStatusMatches.Count > 0 ? query.Where(p => participationStatusMatches.Contains(p.ParticipationStatus)) : query.Where(p => false);
                    break;
                case "source":
                    var sourceMatches = GridSearchHelper.MatchEnum<ParticipationSource>(s);
                    query = sourceMatches.Count > 0 ? query.Where(p => sourceMatches.Contains(p.Source)) : query.Where(p => false);
                    break;
                case "status":
                    // The text is matched as a substring of the words themselves, tested in order.
                    // "act" or "ac" selects active rows, because "active" is checked first even
                    // though "inactive" also contains it. "in" selects inactive rows, and "x"
                    // returns nothing.
                    query = "active".Contains(s, StringComparison.OrdinalIgnoreCase) ? query.Where(p => p.IsActive)
                        : "inactive".Contains(s, StringComparison.OrdinalIgnoreCase) ? query.Where(p => !p.IsActive)
                        : query.Where(p => false);
                    break;
                case "createdBy":
                    // This user query is not run here. It is composed into the participation query
                    // as a subquery, and user ids are compared as strings because CreatedBy holds
                    // a string.
                    var createdByUserIdsForUsername = _context.Users.Where(u => (u.UserName != null && u.UserName.Contains(s)) || u.Email.Contains(s)).Select(u => u.Id.ToString());
                    query = query.Where(p => p.CreatedBy != null && createdByUserIdsForUsername.Contains(p.CreatedBy));
                    break;
                default:
                    // Unlike the single-field cases, empty enum match lists here just make those
                    // terms false, so the other OR terms still decide the row.
                    var statusMatches = GridSearchHelper.MatchEnum<ParticipationStatus>(s);
                    var sourceMatchesDefault = GridSearchHelper.MatchEnum<ParticipationSource>(s);
                    var createdByIds = GridSearchHelper.CreatedByUserIds(_context, s);
                    query = query.Where(p =>
                        p.Payer.PayerName.Contains(s) ||
                        (p.Entity != null && (p.Entity.LegalName.Contains(s) || (p.Entity.Dba != null && p.Entity.Dba.Contains(s)))) ||
                        (p.Plan != null && p.Plan.PlanName.Contains(s)) ||
                        (p.Plan != null && p.Plan.PlanIdPrefix != null && p.Plan.PlanIdPrefix.Contains(s)) ||
                        (p.Plan != null && p.Plan.Payer != null && p.Plan.Payer.PayerName.Contains(s)) ||
                        statusMatches.Contains(p.ParticipationStatus) || sourceMatchesDefault.Contains(p.Source) ||
                        (p.CreatedBy != null && createdByIds.Contains(p.CreatedBy)));
                    break;
            }
        }

        // Column filters are applied after the search, so a row must satisfy both.
        query = ApplyFilters(query, request);

        // ApplySort compares field names exactly after trimming, so casing matters for sortBy but
        // not for sortOrder.
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        // Paging runs on the filtered, sorted query, so TotalCount reflects every matching row,
        // not just this page.
        var result = await PaginatedList<EntityPlanParticipation>.CreateAsync(query, pageNumber, pageSize, cancellationToken);
        // Creator names are resolved only for the ids on the current page, in one lookup, before
        // the in-memory mapping uses them.
        var resolveName = await CreatedByNameResolver.BuildAsync(_context, result.Items.Select(p => p.CreatedBy), cancellationToken);
        var items = result.Items.Select(p => new EntityPlanParticipationListItemDto(
            p.Id,
            p.EntityId,
            p.PlanId,
            p.PayerId,
            p.Payer.PayerName,
            p.Entity != null ? p.Entity.Dba ?? p.Entity.LegalName : null,
            p.Plan?.PlanName,
            p.Plan?.Payer != null ? $"{p.Plan.PlanName} ({p.Plan.Payer.PayerName})" : p.Plan?.PlanName,
            p.ParticipationStatus,
            p.EffectiveFrom,
            p.EffectiveTo,
            p.Source,
            p.IsActive) { CreatedAt = p.CreatedAt, UpdatedAt = p.UpdatedAt, CreatedByName = resolveName(p.CreatedBy) }).ToList();

        return new PaginatedList<EntityPlanParticipationListItemDto>(items, result.TotalCount, pageNumber, pageSize);
    }

    /// <summary>
    /// Each non-empty filter adds a further AND condition. Text filters are trimmed and matched as
    /// substrings, and enum filters as exact values.
    /// </summary>
    private IQueryable<EntityPlanParticipation> ApplyFilters(IQueryable<EntityPlanParticipation> query, GetEntityPlanParticipationsQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterEntity))
        {
            var v = request.FilterEntity.Trim();
            query = query.Where(p => p.Entity != null && (p.Entity.LegalName.Contains(v) || (p.Entity.Dba != null && p.Entity.Dba.Contains(v))));
        }
        if (!string.IsNullOrWhiteSpace(request.FilterPlan))
        {
            var v = request.FilterPlan.Trim();
            query = query.Where(p => (p.Plan != null && p.Plan.PlanName.Contains(v)) || (p.Plan != null && p.Plan.PlanIdPrefix != null && p.Plan.PlanIdPrefix.Contains(v)) || (p.Plan != null && p.Plan.Payer != null && p.Plan.Payer.PayerName.Contains(v)));
        }
        if (request.FilterParticipationStatus.HasValue)
            query = query.Where(p => p.ParticipationStatus == request.FilterParticipationStatus.Value);
        // Date ranges cover whole days. A From value is cut to midnight and compared with >=. A To
        // value of any time on day D becomes < midnight starting day D+1, so all of day D is
        // included.
        if (request.FilterEffectiveFromFrom.HasValue)
        {
            var from = request.FilterEffectiveFromFrom.Value.Date;
            query = query.Where(p => p.EffectiveFrom >= from);
        }
        if (request.FilterEffectiveFromTo.HasValue)
        {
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
            query = query.Where(p => p.Source == request.FilterSource.Value);
        if (!string.IsNullOrWhiteSpace(request.FilterCreatedBy))
        {
            var v = request.FilterCreatedBy.Trim();
            // Matching creators by user name or email uses the same subquery pattern as the
            // createdBy search case.
            var userIds = _context.Users.Where(u => (u.UserName != null && u.UserName.Contains(v)) || u.Email.Contains(v)).Select(u => u.Id.ToString());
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
    /// Descending applies only when sortOrder equals "desc" ignoring case; any other value,
    /// including null, sorts ascending. Rows without an entity or plan sort as the empty string.
    /// createdBy sorts by the stored id string, not the resolved name. A null or unrecognized
    /// sortBy orders by plan name, then entity label.
    /// </summary>
    private static IQueryable<EntityPlanParticipation> ApplySort(IQueryable<EntityPlanParticipation> query, string? sortBy, string? sortOrder)
    {
        var desc = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);
        return sortBy switch
        {
            "entity" => desc ? query.OrderByDescending(p => p.Entity != null ? (p.Entity.Dba ?? p.Entity.LegalName) : "") : query.OrderBy(p => p.Entity != null ? (p.Entity.Dba ?? p.Entity.LegalName) : ""),
            "plan" => desc ? query.OrderByDescending(p => p.Plan != null ? p.Plan.PlanName : "") : query.OrderBy(p => p.Plan != null ? p.Plan.PlanName : ""),
            "participationStatus" => desc ? query.OrderByDescending(p => p.ParticipationStatus) : query.OrderBy(p => p.ParticipationStatus),
            "effectiveFrom" => desc ? query.OrderByDescending(p => p.EffectiveFrom) : query.OrderBy(p => p.EffectiveFrom),
            "effectiveTo" => desc ? query.OrderByDescending(p => p.EffectiveTo) : query.OrderBy(p => p.EffectiveTo),
            "source" => desc ? query.OrderByDescending(p => p.Source) : query.OrderBy(p => p.Source),
            "status" => desc ? query.OrderByDescending(p => p.IsActive) : query.OrderBy(p => p.IsActive),
            "createdAt" => desc ? query.OrderByDescending(p => p.CreatedAt) : query.OrderBy(p => p.CreatedAt),
            "createdBy" => desc ? query.OrderByDescending(p => p.CreatedBy) : query.OrderBy(p => p.CreatedBy),
            _ => query.OrderBy(p => p.Plan != null ? p.Plan.PlanName : "").ThenBy(p => p.Entity != null ? (p.Entity.Dba ?? p.Entity.LegalName) : "")
        };
    }
}
