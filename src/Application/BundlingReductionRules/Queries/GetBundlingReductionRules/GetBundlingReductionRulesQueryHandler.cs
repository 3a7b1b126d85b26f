/*
 * Answers a paged grid request for bundling reduction rules by building one read-only query and
 * then narrowing it in a fixed order: the explicit code, rule-type and active filters first, then
 * the free-text search, then the creator and creation-date filters, and finally the sort. All of
 * these steps are combined with AND. Only the requested page is loaded through
 * PaginatedList.CreateAsync. The creators on that page are then turned into display names in one
 * batch, and each entity is copied into a DTO.
 */
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.BundlingReductionRules.Queries.GetBundlingReductionRules;

public class GetBundlingReductionRulesQueryHandler : IRequestHandler<GetBundlingReductionRulesQuery, PaginatedList<BundlingReductionRuleDto>>
{
    private readonly IApplicationDbContext _context;

    public GetBundlingReductionRulesQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<BundlingReductionRuleDto>> Handle(GetBundlingReductionRulesQuery request, CancellationToken cancellationToken)
    {
        // The normalized page number and size are used both for the query and in the returned
        // list, so callers see the values actually applied rather than the raw request values.
        var (pageNumber, pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        // The entities are only read and projected into DTOs, so change tracking is not needed.
        var query = _context.BundlingReductionRules
            .AsNoTracking();

        // The code filters match substrings of the trimmed input, not exact codes, so "99" matches
        // any primary code containing "99".
        if (!string.IsNullOrWhiteSpace(request.PrimaryCptCode))
            query = query.Where(c => c.PrimaryCptCode.Contains(request.PrimaryCptCode.Trim()));
        if (!string.IsNullOrWhiteSpace(request.SecondaryCptCode))
            query = query.Where(c => c.SecondaryCptCode.Contains(request.SecondaryCptCode.Trim()));
        if (request.RuleType.HasValue)
            query = query.Where(c => c.RuleType == request.RuleType);
        if (request.IsActive.HasValue)
            query = query.Where(c => c.IsActive == request.IsActive.Value);

        // SearchField picks a single column to search. A missing or unrecognized value falls
        // through to the default branch, which ORs the text across several columns.
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var s = request.Search.Trim();
            switch (request.SearchField?.Trim())
            {
                case "primaryCptCode": query = query.Where(c => c.PrimaryCptCode.Contains(s)); break;
                case "secondaryCptCode": query = query.Where(c => c.SecondaryCptCode.Contains(s)); break;
                case "ruleType":
                    var matching = GridSearchHelper.MatchEnum<BundlingReductionRuleType>(s);
                    // If the text matches no enum name, the query is forced empty rather than left
                    // unfiltered, so searching for a nonexistent rule type returns no rows.
                    query = matching.Count > 0
                        ? query.Where(c => matching.Contains(c.RuleType))
                        : query.Where(c => false);
                    break;
                case "createdBy":
                    // CreatedBy stores a user ID, so the search text is first turned into the IDs
                    // of matching users, and rules are then matched against those IDs.
                    var userIds = GridSearchHelper.CreatedByUserIds(_context, s);
                    query = query.Where(c => c.CreatedBy != null && userIds.Contains(c.CreatedBy));
                    break;
                default:
                    // An empty SearchFields list makes every searchable column eligible. Otherwise
                    // only the named columns are searched; for example, naming only "ruleType"
                    // means code matches are ignored.
                    var fields = GridSearchHelper.ParseSearchFields(request.SearchFields);
                    var fAll = fields.Count == 0;
                    var fPrimary = fAll || fields.Contains("primaryCptCode");
                    var fSecondary = fAll || fields.Contains("secondaryCptCode");
                    var fRuleType = fAll || fields.Contains("ruleType");
                    var fCreatedBy = fAll || fields.Contains("createdBy");
                    // The rule-type and creator lookups run only when their field is enabled. A
                    // disabled field gets an empty list, so its term in the OR can never match.
                    var ruleTypeMatches = fRuleType ? GridSearchHelper.MatchEnum<BundlingReductionRuleType>(s) : new List<BundlingReductionRuleType>();
                    var createdByIds = fCreatedBy ? GridSearchHelper.CreatedByUserIds(_context, s).ToList() : new List<string>();
                    query = query.Where(c =>
                        (fPrimary && c.PrimaryCptCode.Contains(s)) ||
                        (fSecondary && c.SecondaryCptCode.Contains(s)) ||
                        (fRuleType && ruleTypeMatches.Contains(c.RuleType)) ||
                        (fCreatedBy && c.CreatedBy != null && createdByIds.Contains(c.CreatedBy)));
                    break;
            }
        }

        query = ApplyFilters(query, request);
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        // Paging happens before names are resolved, so only the creators of the current page are
        // looked up.
        var paginated = await PaginatedList<BundlingReductionRule>.CreateAsync(query, pageNumber, pageSize, cancellationToken);

        var resolveName = await CreatedByNameResolver.BuildAsync(_context, paginated.Items.Select(c => c.CreatedBy), cancellationToken);
        return new PaginatedList<BundlingReductionRuleDto>(
            paginated.Items.Select(c => new BundlingReductionRuleDto(
                c.Id, c.PrimaryCptCode, c.SecondaryCptCode, c.ReductionFactor, c.Modifier59Override,
                c.RuleType, c.RuleName, c.EffectiveStartDate, c.EffectiveEndDate, c.IsActive)
            {
                CreatedAt = c.CreatedAt,
                UpdatedAt = c.UpdatedAt,
                CreatedByName = resolveName(c.CreatedBy)
            }).ToList(),
            paginated.TotalCount,
            pageNumber,
            pageSize);
    }

    private IQueryable<BundlingReductionRule> ApplyFilters(IQueryable<BundlingReductionRule> query, GetBundlingReductionRulesQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterCreatedBy))
        {
            // The creator filter matches a substring of either the user name or the email. The
            // result stays a query, so it is composed into the main query instead of being loaded
            // separately.
            var userIds = _context.Users
                .Where(u => (u.UserName != null && u.UserName.Contains(request.FilterCreatedBy.Trim()))
                    || u.Email.Contains(request.FilterCreatedBy.Trim()))
                .Select(u => u.Id.ToString());
            query = query.Where(c => c.CreatedBy != null && userIds.Contains(c.CreatedBy));
        }
        if (request.FilterCreatedFrom.HasValue)
        {
            // The start date is cut to midnight and included, so a time of day in the input does
            // not drop earlier rules from that day.
            var from = request.FilterCreatedFrom.Value.Date;
            query = query.Where(c => c.CreatedAt >= from);
        }
        if (request.FilterCreatedTo.HasValue)
        {
            // The end date covers its whole day: a value at 10:00 on some day becomes an exclusive
            // bound at midnight of the next day.
            var toExclusive = request.FilterCreatedTo.Value.Date.AddDays(1);
            query = query.Where(c => c.CreatedAt < toExclusive);
        }
        return query;
    }

    private IQueryable<BundlingReductionRule> ApplySort(IQueryable<BundlingReductionRule> query, string? sortBy, string? sortOrder)
    {
        // Only "desc" (in any letter case) sorts descending; any other value sorts ascending.
        // sortBy itself is compared case-sensitively.
        var desc = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);
        // "isActive" and "status" both sort by IsActive. The fallback always sorts by primary code
        // and then secondary code in ascending order, whatever the requested direction.
        return sortBy switch
        {
            "primaryCptCode" => desc ? query.OrderByDescending(c => c.PrimaryCptCode) : query.OrderBy(c => c.PrimaryCptCode),
            "secondaryCptCode" => desc ? query.OrderByDescending(c => c.SecondaryCptCode) : query.OrderBy(c => c.SecondaryCptCode),
            "reductionFactor" => desc ? query.OrderByDescending(c => c.ReductionFactor) : query.OrderBy(c => c.ReductionFactor),
            "ruleType" => desc ? query.OrderByDescending(c => c.RuleType) : query.OrderBy(c => c.RuleType),
            "isActive" => desc ? query.OrderByDescending(c => c.IsActive) : query.OrderBy(c => c.IsActive),
            "status" => desc ? query.OrderByDescending(c => c.IsActive) : query.OrderBy(c => c.IsActive),
            "createdAt" => desc ? query.OrderByDescending(c => c.CreatedAt) : query.OrderBy(c => c.CreatedAt),
            "createdBy" => query.OrderByCreatedByName(_context, desc),
            _ => query.OrderBy(c => c.PrimaryCptCode).ThenBy(c => c.SecondaryCptCode)
        };
    }
}
