/*
 * Answers a paged, filtered and sorted grid query over fee schedule applicability rules, and
 * returns them as DTOs with creator names filled in. Handle builds one untracked IQueryable in
 * stages: the payer-category and active flags, then a grid search on one named field or across
 * several fields, then the column filters in ApplyFilters, then the ordering in ApplySort. The
 * sorted query goes to PaginatedList.CreateAsync with the normalized page values. Creator names
 * are then resolved for the rows on that page only, and each entity is mapped to an
 * ApplicabilityRuleDto.
 */
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.ApplicabilityRules.Queries.GetApplicabilityRules;
public class GetApplicabilityRulesQueryHandler
    : IRequestHandler<GetApplicabilityRulesQuery, PaginatedList<ApplicabilityRuleDto>>
{
    /// <summary>
    /// The context is the only state the handler holds; Handle and ApplyFilters build their queries
    /// on it, and nothing is kept between calls.
    /// </summary>
    private readonly IApplicationDbContext _context;

    public GetApplicabilityRulesQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<ApplicabilityRuleDto>> Handle(
        GetApplicabilityRulesQuery    request,
        CancellationToken             cancellationToken)
    {
        // The normalized pair is used both to fetch the page and to build the returned list, so
        // the reported page number and size match the ones actually applied.
        var (pageNumber, pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        // Base query
        var query = _context.FeeScheduleApplicabilityRules
            .AsNoTracking();

        // ── WHERE ─────────────────────────────────────────────────────────────
        if (request.PayerCategory.HasValue)
            query = query.Where(r => r.PayerCategory == request.PayerCategory.Value);

        if (request.IsActive.HasValue)
            query = query.Where(r => r.IsActive == request.IsActive.Value);

        // Grid-search WHERE
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            // The trimmed term is what the lambdas below capture, so spaces around the user's
            // input are never part of the substring match.
            var s = request.Search.Trim();
            var searchField = request.SearchField?.Trim();

            // The field name is compared case-sensitively, so null, "*", any unknown name or a
            // differently cased name all fall to the default multi-field branch.
            switch (searchField)
            {
                case "displayName":
                    query = query.Where(r => r.DisplayName.Contains(s));
                    break;

                case "responsiblePayerEntityType":
                    query = query.Where(r => r.ResponsiblePayerEntityType.Contains(s));
                    break;

                case "responsiblePlanType":
                    // When the text matches no enum value, Where(r => false) returns no rows
                    // instead of dropping the filter, so a term like "xyz" on this column gives an
                    // empty page.
                    var matchingPlanTypes = GridSearchHelper.MatchEnum<PlanCategory>(s);
                    query = matchingPlanTypes.Count > 0
                        ? query.Where(r => r.ResponsiblePlanType != null &&
                                           matchingPlanTypes.Contains(r.ResponsiblePlanType!.Value))
                        : query.Where(r => false);
                    break;

                case "feeScheduleApplied":
                    // This works the same way as the plan-type case: an empty match list gives no
                    // rows, and otherwise the column must be one of the matched values.
                    var matchingFsa = GridSearchHelper.MatchEnum<ApplicabilityFeeScheduleApplied>(s);
                    query = matchingFsa.Count > 0
                        ? query.Where(r => matchingFsa.Contains(r.FeeScheduleApplied))
                        : query.Where(r => false);
                    break;

                case "createdBy":
                    // CreatedBy holds user ids as strings, so rules whose CreatedBy is null can
                    // never match a creator search.
                    var userIds = GridSearchHelper.CreatedByUserIds(_context, s);
                    query = query.Where(r => r.CreatedBy != null && userIds.Contains(r.CreatedBy));
                    break;

                default: // "*" — all fields
                {
                    // An empty field list means every one of the five searchable fields is used.
                    var fields = GridSearchHelper.ParseSearchFields(request.SearchFields);
                    bool all   = fields.Count == 0;

                    bool fDisplayName                = all || fields.Contains("displayName");
                    bool fResponsiblePayerEntityType  = all || fields.Contains("responsiblePayerEntityType");
                    bool fResponsiblePlanType          = all || fields.Contains("responsiblePlanType");
                    bool fFeeScheduleApplied           = all || fields.Contains("feeScheduleApplied");
                    bool fCreatedBy                    = all || fields.Contains("createdBy");

                    // The enum matches and user ids are computed before the Where so that the
                    // lambda only captures flags and lists. For a field that is not selected, both
                    // its flag and its list are empty, so its OR branch is always false.
                    var responsiblePlanTypeMatches = fResponsiblePlanType
                        ? GridSearchHelper.MatchEnum<PlanCategory>(s)
                        : new List<PlanCategory>();

                    var feeScheduleAppliedMatches = fFeeScheduleApplied
                        ? GridSearchHelper.MatchEnum<ApplicabilityFeeScheduleApplied>(s)
                        : new List<ApplicabilityFeeScheduleApplied>();

                    var createdByIds = fCreatedBy
                        ? GridSearchHelper.CreatedByUserIds(_context, s).ToList()
                        : new List<string>();

                    // A row is kept when any selected field matches. For example, with only
                    // displayName and createdBy selected, a rule passes if its display name
                    // contains the term or its creator id is in createdByIds.
                    query = query.Where(r =>
                        (fDisplayName              && r.DisplayName.Contains(s))                     ||
                        (fResponsiblePayerEntityType && r.ResponsiblePayerEntityType.Contains(s))    ||
                        (fResponsiblePlanType       && r.ResponsiblePlanType != null &&
                                                       responsiblePlanTypeMatches.Contains(r.ResponsiblePlanType!.Value)) ||
                        (fFeeScheduleApplied        && feeScheduleAppliedMatches.Contains(r.FeeScheduleApplied))       ||
                        (fCreatedBy                 && r.CreatedBy != null && createdByIds.Contains(r.CreatedBy)));
                    break;
                }
            }
        }

        // The column filters are added after the search, so they narrow its result with AND and
        // never widen it.
        query = ApplyFilters(query, request);

        // ── ORDER BY ──────────────────────────────────────────────────────────
        var sorted = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        // ── PAGINATED RESULT ──────────────────────────────────────────────────
        var paginated  = await PaginatedList<FeeScheduleApplicabilityRule>.CreateAsync(sorted, pageNumber, pageSize, cancellationToken);
        // Only the CreatedBy values on the current page are resolved, and resolveName then maps
        // each id to the name placed in the DTO.
        var resolveName = await CreatedByNameResolver.BuildAsync(_context, paginated.Items.Select(r => r.CreatedBy), cancellationToken);

        // The mapping runs in memory over the entities that were already fetched for this page.
        var dtos = paginated.Items.Select(r => new ApplicabilityRuleDto(
            r.Id,
            r.SortOrder,
            r.RuleSetName,
            r.DisplayName,
            r.ResponsiblePayerEntityType,
            r.PrimaryPayerEntityType,
            r.ResponsiblePlanType,
            r.PrimaryPlanType,
            r.ProviderParticipation,
            r.PayerCategory,
            r.FeeScheduleApplied,
            r.FallbackFeeScheduleApplied,
            r.MerCalculationScope,
            r.IsActive,
            r.State,
            r.PlaceOfService,
            r.PrimaryFeeScheduleId,
            r.Modifier,
            r.EffectiveStartDate,
            r.EffectiveEndDate,
            r.MultiplierPct)
        {
            CreatedAt     = r.CreatedAt,
            UpdatedAt     = r.UpdatedAt,
            CreatedByName = resolveName(r.CreatedBy)
        }).ToList();

        // The total count is taken unchanged from the entity page.
        return new PaginatedList<ApplicabilityRuleDto>(dtos, paginated.TotalCount, pageNumber, pageSize);
    }

    /// <summary>
    /// Each filter that is present adds one AND condition. Text filters are trimmed substring
    /// matches, and enum filters test exact equality.
    /// </summary>
    private IQueryable<FeeScheduleApplicabilityRule> ApplyFilters(
        IQueryable<FeeScheduleApplicabilityRule> query, GetApplicabilityRulesQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterDisplayName))
        {
            var val = request.FilterDisplayName.Trim();
            query = query.Where(r => r.DisplayName.Contains(val));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterResponsiblePayerEntityType))
        {
            var val = request.FilterResponsiblePayerEntityType.Trim();
            query = query.Where(r => r.ResponsiblePayerEntityType.Contains(val));
        }

        if (request.FilterResponsiblePlanType.HasValue)
            query = query.Where(r => r.ResponsiblePlanType == request.FilterResponsiblePlanType.Value);

        if (request.FilterFeeScheduleApplied.HasValue)
            query = query.Where(r => r.FeeScheduleApplied == request.FilterFeeScheduleApplied.Value);

        if (!string.IsNullOrWhiteSpace(request.FilterCreatedBy))
        {
            var val     = request.FilterCreatedBy.Trim();
            // userIds is still a query, so Contains becomes part of the same database query. A
            // user matches when the text appears in the user name, if there is one, or in the
            // email.
            var userIds = _context.Users.Where(u => (u.UserName != null && u.UserName.Contains(val)) || u.Email.Contains(val)).Select(u => u.Id.ToString());
            query = query.Where(r => r.CreatedBy != null && userIds.Contains(r.CreatedBy));
        }

        if (request.FilterCreatedFrom.HasValue)
        {
            // Dropping the time part makes the start bound cover the whole first day.
            var from = request.FilterCreatedFrom.Value.Date;
            query = query.Where(r => r.CreatedAt >= from);
        }

        if (request.FilterCreatedTo.HasValue)
        {
            // Any time on the end day is moved to midnight of the next day and compared with
            // strict less-than, so every rule created during that day is included.
            var toExclusive = request.FilterCreatedTo.Value.Date.AddDays(1);
            query = query.Where(r => r.CreatedAt < toExclusive);
        }

        return query;
    }

    private IQueryable<FeeScheduleApplicabilityRule> ApplySort(
        IQueryable<FeeScheduleApplicabilityRule> query,
        string? sortBy,
        string? sortOrder)
    {
        // Any value other than "desc" in some casing, including null, gives an ascending sort.
        var desc = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);

        // sortBy is matched case-sensitively. A null or unknown sortBy ignores sortOrder and
        // orders ascending by SortOrder, then by PayerCategory. Sorting by creator name is
        // delegated to OrderByCreatedByName, which gets the context and the direction.
        return sortBy switch
        {
            "displayName"                => desc ? query.OrderByDescending(r => r.DisplayName)                : query.OrderBy(r => r.DisplayName),
            "responsiblePayerEntityType" => desc ? query.OrderByDescending(r => r.ResponsiblePayerEntityType) : query.OrderBy(r => r.ResponsiblePayerEntityType),
            "responsiblePlanType"        => desc ? query.OrderByDescending(r => r.ResponsiblePlanType)        : query.OrderBy(r => r.ResponsiblePlanType),
            "feeScheduleApplied"         => desc ? query.OrderByDescending(r => r.FeeScheduleApplied)         : query.OrderBy(r => r.FeeScheduleApplied),
            "isActive"                   => desc ? query.OrderByDescending(r => r.IsActive)                   : query.OrderBy(r => r.IsActive),
            "createdAt"                  => desc ? query.OrderByDescending(r => r.CreatedAt)                  : query.OrderBy(r => r.CreatedAt),
            "createdBy"                  => query.OrderByCreatedByName(_context, desc),
            _                            => query.OrderBy(r => r.SortOrder).ThenBy(r => r.PayerCategory)
        };
    }
}
