/*
 * Serves one page of plans for a grid. It builds an untracked query over plans with their payer,
 * narrows it by the optional filters, and then applies either a single-column search or a search
 * across several columns. The result is sorted, paged, and mapped to list DTOs. Creator names are
 * resolved only for the rows on the returned page, after paging, so the lookup stays bounded by
 * the page size.
 */
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Plans.Queries.GetPlans;

public class GetPlansQueryHandler : IRequestHandler<GetPlansQuery, PaginatedList<PlanListItemDto>>
{
    private readonly IApplicationDbContext _context;

    public GetPlansQueryHandler(IApplicationDbContext context) => _context = context;

    public async Task<PaginatedList<PlanListItemDto>> Handle(GetPlansQuery request, CancellationToken cancellationToken)
    {
        // The normalized values drive both the fetch and the returned list, so the page metadata
        // reported matches the page actually read.
        var (pageNumber, pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        // Entities are only read and mapped, so change tracking is skipped. Payer is included
        // because the linked-payer search, sort and DTO mapping all read PayerName.
        var query = _context.Plans.AsNoTracking().Include(p => p.Payer).AsQueryable();

        // Filters stack with AND, so a request with both a PayerId and UnlinkedOnly matches no
        // plan.
        if (request.PayerId.HasValue)
            query = query.Where(p => p.PayerId == request.PayerId.Value);

        if (request.UnlinkedOnly)
            query = query.Where(p => p.PayerId == null);

        if (request.OrganizationId.HasValue)
            query = query.Where(p => p.OrganizationId == request.OrganizationId.Value);

        if (request.Status.HasValue)
            query = query.Where(p => p.Status == request.Status.Value);

        // Whitespace-only search is ignored entirely. SearchField picks one column; a null or
        // unrecognized field value falls through to the multi-field default branch.
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var search = request.Search.Trim();
            var field = request.SearchField?.Trim();

            switch (field)
            {
                case "planName":
                    query = query.Where(p => p.PlanName.Contains(search));
                    break;
                case "state":
                    query = query.Where(p => p.State != null && p.State.Contains(search));
                    break;
                case "linkedPayerName":
                    query = query.Where(p => p.Payer != null && p.Payer.PayerName.Contains(search));
                    break;
                case "createdBy":
                {
                    // Creator search first collects the user ids matching the text, then keeps
                    // plans whose CreatedBy is among them.
                    var userIds = GridSearchHelper.CreatedByUserIds(_context, search);
                    query = query.Where(p => p.CreatedBy != null && userIds.Contains(p.CreatedBy));
                    break;
                }
                case "planCategory":
                {
                    var matching = GridSearchHelper.MatchEnum<PlanCategory>(search);
                    // When the text matches no enum value, Where(false) yields an empty result
                    // instead of dropping the filter.
                    query = matching.Count > 0
                        ? query.Where(p => matching.Contains(p.PlanCategory))
                        : query.Where(p => false);
                    break;
                }
                case "planType":
                {
                    var matching = GridSearchHelper.MatchEnum<PlanType>(search);
                    query = matching.Count > 0
                        ? query.Where(p => matching.Contains(p.PlanType))
                        : query.Where(p => false);
                    break;
                }
                case "status":
                {
                    var matching = GridSearchHelper.MatchEnum<PayerStatus>(search);
                    query = matching.Count > 0
                        ? query.Where(p => matching.Contains(p.Status))
                        : query.Where(p => false);
                    break;
                }
                default:
                {
                    // An empty SearchFields list means all seven fields are searched. For example,
                    // fields {planName} sets only fPlanName, so only the plan name is checked.
                    var fields = GridSearchHelper.ParseSearchFields(request.SearchFields);
                    var all = fields.Count == 0;
                    var fPlanName = all || fields.Contains("planName");
                    var fState = all || fields.Contains("state");
                    var fLinkedPayer = all || fields.Contains("linkedPayerName");
                    var fPlanCategory = all || fields.Contains("planCategory");
                    var fPlanType = all || fields.Contains("planType");
                    var fStatus = all || fields.Contains("status");
                    var fCreatedBy = all || fields.Contains("createdBy");

                    // Enum matches and creator ids are computed only for enabled fields and
                    // captured as lists for the predicate.
                    var planCategoryMatches = fPlanCategory ? GridSearchHelper.MatchEnum<PlanCategory>(search) : new List<PlanCategory>();
                    var planTypeMatches = fPlanType ? GridSearchHelper.MatchEnum<PlanType>(search) : new List<PlanType>();
                    var statusMatches = fStatus ? GridSearchHelper.MatchEnum<PayerStatus>(search) : new List<PayerStatus>();
                    // ToList turns the ids into a concrete list that the predicate captures.
                    var createdByIds = fCreatedBy
                        ? GridSearchHelper.CreatedByUserIds(_context, search).ToList()
                        : new List<string>();

                    // A plan passes if any enabled field matches. Disabled fields contribute false
                    // through their captured flag.
                    query = query.Where(p =>
                        (fPlanName && p.PlanName.Contains(search)) ||
                        (fState && p.State != null && p.State.Contains(search)) ||
                        (fLinkedPayer && p.Payer != null && p.Payer.PayerName.Contains(search)) ||
                        (fPlanCategory && planCategoryMatches.Contains(p.PlanCategory)) ||
                        (fPlanType && planTypeMatches.Contains(p.PlanType)) ||
                        (fStatus && statusMatches.Contains(p.Status)) ||
                        (fCreatedBy && p.CreatedBy != null && createdByIds.Contains(p.CreatedBy)));
                    break;
                }
            }
        }

        // Sorting comes after filtering and before paging, so each page is a slice of the sorted,
        // filtered set.
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        // Paging runs on Plan entities; TotalCount reflects all filtered rows, not just this page.
        var result = await PaginatedList<Plan>.CreateAsync(query, pageNumber, pageSize, cancellationToken);
        // Names are resolved only for creators on this page, and the returned delegate is then
        // applied per row.
        var resolveName = await CreatedByNameResolver.BuildAsync(
            _context,
            result.Items.Select(p => p.CreatedBy),
            cancellationToken);

        var items = result.Items.Select(p => new PlanListItemDto(
            p.Id,
            p.PlanName,
            p.State,
            p.PlanIdPrefix,
            p.PayerId,
            p.Payer != null ? p.Payer.PayerName : null,
            p.PlanCategory,
            p.PlanType,
            p.OonBenefits,
            p.NsaEligible,
            p.NsaCategory,
            p.Status)
        {
            CreatedAt = p.CreatedAt,
            UpdatedAt = p.UpdatedAt,
            CreatedByName = resolveName(p.CreatedBy)
        }).ToList();

        // The page is rebuilt around the DTOs, keeping the entity page's total count and the
        // normalized paging values.
        return new PaginatedList<PlanListItemDto>(items, result.TotalCount, pageNumber, pageSize);
    }

    /// <summary>
    /// Sort keys match case-sensitively. Descending applies only when sortOrder is "desc" in any
    /// casing; any other value sorts ascending.
    /// </summary>
    private IQueryable<Plan> ApplySort(IQueryable<Plan> query, string? sortBy, string? sortOrder)
    {
        var descending = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);

        return sortBy switch
        {
            "planName" => descending
                ? query.OrderByDescending(p => p.PlanName)
                : query.OrderBy(p => p.PlanName),
            "state" => descending
                ? query.OrderByDescending(p => p.State)
                : query.OrderBy(p => p.State),
            "linkedPayerName" => descending
                ? query.OrderByDescending(p => p.Payer != null ? p.Payer.PayerName : null)
                : query.OrderBy(p => p.Payer != null ? p.Payer.PayerName : null),
            "planCategory" => descending
                ? query.OrderByDescending(p => p.PlanCategory)
                : query.OrderBy(p => p.PlanCategory),
            "planType" => descending
                ? query.OrderByDescending(p => p.PlanType)
                : query.OrderBy(p => p.PlanType),
            "status" => descending
                ? query.OrderByDescending(p => p.Status)
                : query.OrderBy(p => p.Status),
            "createdAt" => descending
                ? query.OrderByDescending(p => p.CreatedAt)
                : query.OrderBy(p => p.CreatedAt),
            "createdBy" => CreatedBySortHelper.OrderByCreatedByName(query, _context, descending),
            _ => query.OrderBy(p => p.PlanName)
        };
    }
}
