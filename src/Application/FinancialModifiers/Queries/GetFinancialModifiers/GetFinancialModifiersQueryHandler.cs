/*
 * Returns one page of financial modifiers as DTOs after filtering, searching and sorting them.
 * Handle builds a no-tracking query and narrows it step by step: code and active flag first, then
 * the free-text search, then the column filters in ApplyFilters. ApplySort then orders it, and the
 * query is paged. Every step ANDs onto the same query. Creator IDs on the fetched page are turned
 * into display names in one batch before mapping.
 */
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FinancialModifiers.Queries.GetFinancialModifiers;

public class GetFinancialModifiersQueryHandler
    : IRequestHandler<GetFinancialModifiersQuery, PaginatedList<FinancialModifierDto>>
{
    private readonly IApplicationDbContext _context;

    public GetFinancialModifiersQueryHandler(IApplicationDbContext context)
        => _context = context;

    public async Task<PaginatedList<FinancialModifierDto>> Handle(
        GetFinancialModifiersQuery request,
        CancellationToken cancellationToken)
    {
        // The normalized pair, not the raw request values, is used both for fetching and in the
        // returned list.
        var (pageNumber, pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        // Results are only read and mapped to DTOs, so change tracking is skipped.
        var query = _context.FinancialModifiers.AsNoTracking();

        if (!string.IsNullOrWhiteSpace(request.ModifierCode))
            query = query.Where(c => c.ModifierCode.Contains(request.ModifierCode.Trim()));

        if (request.IsActive is not null)
            query = query.Where(c => c.IsActive == request.IsActive);

        // Search — searchField or searchFields, AND-combined with dedicated filters.
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var s = request.Search.Trim();
            var searchField = request.SearchField?.Trim();

            // The match is exact and case-sensitive. A null or unknown SearchField falls to the
            // default branch, which reads SearchFields instead.
            switch (searchField)
            {
                case "modifierCode":
                    query = query.Where(c => c.ModifierCode.Contains(s));
                    break;
                case "createdBy":
                    var userIds = GridSearchHelper.CreatedByUserIds(_context, s);
                    query = query.Where(c => c.CreatedBy != null && userIds.Contains(c.CreatedBy));
                    break;
                default:
                {
                    var fields = GridSearchHelper.ParseSearchFields(request.SearchFields);
                    // An empty parsed list means every field is searched. For example,
                    // SearchFields naming only "createdBy" sets fModifierCode false, so only a
                    // creator match counts. If fCreatedBy is false, no user lookup is run.
                    var fModifierCode = fields.Count == 0 || fields.Contains("modifierCode");
                    var fCreatedBy = fields.Count == 0 || fields.Contains("createdBy");
                    var createdByIds = fCreatedBy
                        ? GridSearchHelper.CreatedByUserIds(_context, s).ToList()
                        : new List<string>();
                    query = query.Where(c =>
                        (fModifierCode && c.ModifierCode.Contains(s)) ||
                        (fCreatedBy    && c.CreatedBy != null && createdByIds.Contains(c.CreatedBy)));
                    break;
                }
            }
        }

        // Filters come before sorting so the ordering applies to the already narrowed set.
        query = ApplyFilters(query, request);
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        var paginated = await PaginatedList<FinancialModifier>.CreateAsync(query, pageNumber, pageSize, cancellationToken);
        // Names are resolved only for the rows on this page, not the whole filtered result.
        var resolveName = await CreatedByNameResolver.BuildAsync(
            _context, paginated.Items.Select(c => c.CreatedBy), cancellationToken);

        return new PaginatedList<FinancialModifierDto>(
            paginated.Items.Select(c => new FinancialModifierDto(
                c.Id, c.ModifierCode, c.Factor, c.Description,
                c.EffectiveStartDate, c.EffectiveEndDate, c.IsActive)
            {
                CreatedAt = c.CreatedAt, UpdatedAt = c.UpdatedAt,
                CreatedByName = resolveName(c.CreatedBy)
            }).ToList(),
            paginated.TotalCount, pageNumber, pageSize);
    }

    private IQueryable<FinancialModifier> ApplyFilters(
        IQueryable<FinancialModifier> query,
        GetFinancialModifiersQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterModifierCode))
        {
            var v = request.FilterModifierCode.Trim();
            query = query.Where(c => c.ModifierCode.Contains(v));
        }
        if (request.FilterFactor.HasValue)
            query = query.Where(c => c.Factor == request.FilterFactor.Value);
        if (!string.IsNullOrWhiteSpace(request.FilterCreatedBy))
        {
            var v = request.FilterCreatedBy.Trim();
            // userIds is left as an IQueryable, so it is composed into the modifier query rather
            // than loaded first. Ids are converted to strings to compare with CreatedBy.
            var userIds = _context.Users
                .Where(u => (u.UserName != null && u.UserName.Contains(v)) || u.Email!.Contains(v))
                .Select(u => u.Id.ToString());
            query = query.Where(c => c.CreatedBy != null && userIds.Contains(c.CreatedBy));
        }
        if (request.FilterCreatedFrom.HasValue)
        {
            // Truncating to the date makes the lower bound start at midnight of that day.
            var from = request.FilterCreatedFrom.Value.Date;
            query = query.Where(c => c.CreatedAt >= from);
        }
        if (request.FilterCreatedTo.HasValue)
        {
            // Using the next midnight as an exclusive bound includes the whole end day, whatever
            // time the value carries.
            var toExclusive = request.FilterCreatedTo.Value.Date.AddDays(1);
            query = query.Where(c => c.CreatedAt < toExclusive);
        }
        return query;
    }

    private IQueryable<FinancialModifier> ApplySort(
        IQueryable<FinancialModifier> query, string? sortBy, string? sortOrder)
    {
        // Only "desc", in any letter case, gives descending order. Null or any other value gives
        // ascending.
        var desc = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);

        // Keys match exactly. A null or unknown sortBy falls back to ascending CreatedAt and
        // ignores desc.
        return sortBy switch
        {
            "modifierCode" => desc
                ? query.OrderByDescending(c => c.ModifierCode)
                : query.OrderBy(c => c.ModifierCode),
            "factor" => desc
                ? query.OrderByDescending(c => c.Factor)
                : query.OrderBy(c => c.Factor),
            "createdAt" => desc
                ? query.OrderByDescending(c => c.CreatedAt)
                : query.OrderBy(c => c.CreatedAt),
            "createdBy" => query.OrderByCreatedByName(_context, desc),
            _ => query.OrderBy(c => c.CreatedAt)
        };
    }
}
