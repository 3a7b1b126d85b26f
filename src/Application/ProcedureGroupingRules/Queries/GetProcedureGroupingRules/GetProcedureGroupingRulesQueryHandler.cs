/*
 * Answers a paged query for procedure grouping rules. It builds an untracked query and narrows it
 * step by step, first by the request's code and active-status filters, then by a free-text search,
 * then by the column filters. It then orders the rows, projects each one to
 * ProcedureGroupingRuleDto and hands the result to PaginatedList.CreateAsync to fetch one page.
 * Text filters match a trimmed value anywhere inside the column, and all conditions combine with
 * AND.
 */
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.ProcedureGroupingRules.Queries.GetProcedureGroupingRules;

public class GetProcedureGroupingRulesQueryHandler(IApplicationDbContext context) : IRequestHandler<GetProcedureGroupingRulesQuery, Common.Models.PaginatedList<ProcedureGroupingRuleDto>>
{
    private readonly IApplicationDbContext _context = context;

    public async Task<Common.Models.PaginatedList<ProcedureGroupingRuleDto>> Handle(GetProcedureGroupingRulesQuery request, CancellationToken cancellationToken)
    {
        // Only the normalized page values reach CreateAsync; the raw request values are not used
        // after this point.
        var (pageNumber, pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        // Rows are only read and projected, so the context does not track them.
        var query = _context.ProcedureGroupingRules.AsNoTracking();

        if (!string.IsNullOrWhiteSpace(request.GroupCode))
            query = query.Where(c => c.GroupCode.Contains(request.GroupCode.Trim()));

        if (!string.IsNullOrWhiteSpace(request.CptHcpcsCode))
            query = query.Where(c => c.CptHcpcsCode.Contains(request.CptHcpcsCode.Trim()));

        if (request.IsActive.HasValue)
            query = query.Where(c => c.IsActive == request.IsActive);

        // A SearchField that is null, unknown or not spelled exactly (for example "GroupCode" with
        // a capital G) falls to the default arm, which matches a row if any of the three columns
        // contains the term.
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var s = request.Search.Trim();
            query = request.SearchField?.Trim() switch
            {
                "groupCode" => query.Where(c => c.GroupCode.Contains(s)),
                "groupName" => query.Where(c => c.GroupName.Contains(s)),
                "cptHcpcsCode" => query.Where(c => c.CptHcpcsCode.Contains(s)),
                _ => query.Where(c => c.GroupCode.Contains(s) || c.GroupName.Contains(s) || c.CptHcpcsCode.Contains(s))
            };
        }

        // These are further AND conditions, so a column can be narrowed both here and by the
        // earlier GroupCode or CptHcpcsCode filter.
        query = ApplyFilters(query, request);
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        // The projection stays part of the IQueryable, so the page fetch selects only the DTO
        // columns.
        var dtoQuery = query
            .Select(c => new ProcedureGroupingRuleDto(
                c.Id,
                c.GroupCode,
                c.GroupName,
                c.CptHcpcsCode,
                c.SortOrder,
                c.EffectiveStartDate,
                c.EffectiveEndDate,
                c.IsActive));

        return await Common.Models.PaginatedList<ProcedureGroupingRuleDto>.CreateAsync(
            dtoQuery,
            pageNumber,
            pageSize,
            cancellationToken);
    }

    private static IQueryable<ProcedureGroupingRule> ApplyFilters(IQueryable<ProcedureGroupingRule> query, GetProcedureGroupingRulesQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterGroupCode))
        {
            var v = request.FilterGroupCode.Trim();
            query = query.Where(c => c.GroupCode.Contains(v));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterGroupName))
        {
            var v = request.FilterGroupName.Trim();
            query = query.Where(c => c.GroupName.Contains(v));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterCptHcpcsCode))
        {
            var v = request.FilterCptHcpcsCode.Trim();
            query = query.Where(c => c.CptHcpcsCode.Contains(v));
        }

        return query;
    }

    /// <summary>
    /// sortBy must match a case exactly, while sortOrder matches "desc" in any casing; anything
    /// else, including null, sorts ascending. An unmatched or null sortBy ignores sortOrder and
    /// sorts by GroupCode, then SortOrder, then CptHcpcsCode, all ascending.
    /// </summary>
    private static IQueryable<ProcedureGroupingRule> ApplySort(IQueryable<ProcedureGroupingRule> query, string? sortBy, string? sortOrder)
    {
        var desc = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);
        return sortBy switch
        {
            "groupCode" => desc ? query.OrderByDescending(c => c.GroupCode) : query.OrderBy(c => c.GroupCode),
            "groupName" => desc ? query.OrderByDescending(c => c.GroupName) : query.OrderBy(c => c.GroupName),
            "cptHcpcsCode" => desc ? query.OrderByDescending(c => c.CptHcpcsCode) : query.OrderBy(c => c.CptHcpcsCode),
            "sortOrder" => desc ? query.OrderByDescending(c => c.SortOrder) : query.OrderBy(c => c.SortOrder),
            "isActive" => desc ? query.OrderByDescending(c => c.IsActive) : query.OrderBy(c => c.IsActive),
            _ => query.OrderBy(c => c.GroupCode).ThenBy(c => c.SortOrder).ThenBy(c => c.CptHcpcsCode)
        };
    }
}
