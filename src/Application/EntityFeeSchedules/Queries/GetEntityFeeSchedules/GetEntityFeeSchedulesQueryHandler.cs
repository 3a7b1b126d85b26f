/*
 * Answers a paged grid query over entity fee schedules, each paired with its entity. Handle
 * normalizes paging, joins schedules to entities into flat Row objects, narrows them with search
 * and then column filters, orders them, and has PaginatedList cut one page with a total count.
 * Creator ids are turned into display names only after that page is loaded, and each row becomes a
 * DTO. Search, filters and sort, including the creator lookups they use, are all composed onto one
 * IQueryable before it is executed.
 */
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityFeeSchedules.Queries.GetEntityFeeSchedules;

public class GetEntityFeeSchedulesQueryHandler
    : IRequestHandler<GetEntityFeeSchedulesQuery, PaginatedList<EntityFeeScheduleListItemDto>>
{
    private readonly IApplicationDbContext _context;

    public GetEntityFeeSchedulesQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Flat projection row used for filter / sort before materializing the page.
    /// </summary>
    private sealed class Row
    {
        public Guid EntityId { get; set; }
        public string EntityName { get; set; } = string.Empty;
        public string? Dba { get; set; }
        public EntityType EntityType { get; set; }
        public CommercialInStrategy BillableStrategy { get; set; }
        public decimal? BillableMedicarePercent { get; set; }
        public CommercialInStrategy ExpectedStrategy { get; set; }
        public decimal? ExpectedMedicarePercent { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public string? CreatedBy { get; set; }
    }

    public async Task<PaginatedList<EntityFeeScheduleListItemDto>> Handle(
        GetEntityFeeSchedulesQuery request,
        CancellationToken cancellationToken)
    {
        var (pageNumber, pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        var schedules = _context.EntityFeeSchedules.AsNoTracking();
        var entities = _context.Entities.AsNoTracking();

        // This is an inner join: a schedule whose EntityId matches no entity is dropped, and an
        // entity without a schedule never appears. That is why every DTO below is built with
        // IsConfigured set to true.
        var projected = schedules.Join(
            entities,
            f => f.EntityId,
            e => e.Id,
            (f, e) => new Row
            {
                EntityId = f.EntityId,
                EntityName = e.LegalName,
                Dba = e.Dba,
                EntityType = e.Type,
                BillableStrategy = f.BillableCommercialInStrategy,
                BillableMedicarePercent = f.BillableMedicarePercent,
                ExpectedStrategy = f.ExpectedCommercialInStrategy,
                ExpectedMedicarePercent = f.ExpectedMedicarePercent,
                CreatedAt = f.CreatedAt,
                UpdatedAt = f.UpdatedAt,
                CreatedBy = f.CreatedBy,
            });

        // Search and filters stack with AND, so a row must pass both. Sorting comes last because
        // it must be applied to the already narrowed query.
        projected = ApplySearch(projected, request);
        projected = ApplyFilters(projected, request);
        projected = ApplySort(projected, request.SortBy?.Trim(), request.SortOrder?.Trim());

        // Everything that narrows or orders rows must come before this call, because afterwards
        // only this page's items exist. TotalCount therefore reflects the search and filters.
        var page = await PaginatedList<Row>.CreateAsync(projected, pageNumber, pageSize, cancellationToken);

        // Names are resolved only for the ids on this page, so at most pageSize creators are
        // looked up. The returned delegate is then applied to each row.
        var resolveName = await CreatedByNameResolver.BuildAsync(
            _context,
            page.Items.Select(r => r.CreatedBy),
            cancellationToken);

        var dtos = page.Items.Select(r => new EntityFeeScheduleListItemDto(
            r.EntityId,
            r.EntityName,
            r.Dba,
            r.EntityType,
            IsConfigured: true,
            r.BillableStrategy,
            r.BillableMedicarePercent,
            r.ExpectedStrategy,
            r.ExpectedMedicarePercent)
        {
            CreatedAt = r.CreatedAt,
            UpdatedAt = r.UpdatedAt,
            CreatedByName = resolveName(r.CreatedBy),
        }).ToList();

        // The normalized page number and size are echoed back, not the raw request values.
        return new PaginatedList<EntityFeeScheduleListItemDto>(dtos, page.TotalCount, pageNumber, pageSize);
    }

    private IQueryable<Row> ApplySearch(IQueryable<Row> query, GetEntityFeeSchedulesQuery request)
    {
        // A null, empty or whitespace-only search returns the query unchanged.
        if (string.IsNullOrWhiteSpace(request.Search))
        {
            return query;
        }

        var s = request.Search.Trim();
        var field = request.SearchField?.Trim();

        // The switch compares case-sensitively. A SearchField of exactly entityName, dba or
        // entityType searches only that column and returns early. Any other value, including null,
        // falls through to the multi-field search below.
        switch (field)
        {
            case "entityName":
                return query.Where(r => r.EntityName.Contains(s));
            case "dba":
                return query.Where(r => r.Dba != null && r.Dba.Contains(s));
            case "entityType":
            {
                var matches = GridSearchHelper.MatchEnum<EntityType>(s);
                // If the text names no EntityType member, the predicate is constant false, so the
                // search returns no rows rather than ignoring the type condition.
                if (matches.Count == 0)
                {
                    return query.Where(_ => false);
                }

                return query.Where(r => matches.Contains(r.EntityType));
            }
        }

        // An empty field list means all three columns are searched. For example, if SearchFields
        // names only dba, then fName and fType are false, typeMatches stays empty, and only rows
        // whose Dba contains the text pass.
        var fields = GridSearchHelper.ParseSearchFields(request.SearchFields);
        var all = fields.Count == 0;

        var fName = all || fields.Contains("entityName");
        var fDba = all || fields.Contains("dba");
        var fType = all || fields.Contains("entityType");
        var typeMatches = fType ? GridSearchHelper.MatchEnum<EntityType>(s) : new List<EntityType>();

        // The flags are captured constants, so a disabled column's clause is always false and only
        // the enabled columns can match.
        return query.Where(r =>
            (fName && r.EntityName.Contains(s)) ||
            (fDba && r.Dba != null && r.Dba.Contains(s)) ||
            (fType && typeMatches.Contains(r.EntityType)));
    }

    private IQueryable<Row> ApplyFilters(IQueryable<Row> query, GetEntityFeeSchedulesQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterEntityName))
        {
            var v = request.FilterEntityName.Trim();
            query = query.Where(r => r.EntityName.Contains(v));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterDba))
        {
            var v = request.FilterDba.Trim();
            // A row with a null Dba never passes a Dba filter.
            query = query.Where(r => r.Dba != null && r.Dba.Contains(v));
        }

        if (request.FilterEntityType.HasValue)
        {
            query = query.Where(r => r.EntityType == request.FilterEntityType.Value);
        }

        if (request.FilterBillableStrategy.HasValue)
        {
            query = query.Where(r => r.BillableStrategy == request.FilterBillableStrategy.Value);
        }

        if (request.FilterExpectedStrategy.HasValue)
        {
            query = query.Where(r => r.ExpectedStrategy == request.FilterExpectedStrategy.Value);
        }

        // CreatedBy on the schedule is a user id (string). Filter matches the
        // user's username or email.
        if (!string.IsNullOrWhiteSpace(request.FilterCreatedBy))
        {
            var v = request.FilterCreatedBy.Trim();
            // This query is not executed here. Contains turns it into a subquery of the outer
            // query. Ids are converted to strings so they can be compared with the string
            // CreatedBy.
            var userIds = _context.Users
                .Where(u => (u.UserName != null && u.UserName.Contains(v)) || u.Email.Contains(v))
                .Select(u => u.Id.ToString());
            // When this filter is set, schedules with a null CreatedBy are excluded.
            query = query.Where(r => r.CreatedBy != null && userIds.Contains(r.CreatedBy));
        }

        if (request.FilterCreatedFrom.HasValue)
        {
            // The time of day is dropped, so the range starts at midnight of the given day,
            // inclusive.
            var from = request.FilterCreatedFrom.Value.Date;
            query = query.Where(r => r.CreatedAt >= from);
        }

        if (request.FilterCreatedTo.HasValue)
        {
            // The end is made exclusive at midnight of the following day. Any time given on the
            // last day still admits rows created up to the end of that day.
            var toExclusive = request.FilterCreatedTo.Value.Date.AddDays(1);
            query = query.Where(r => r.CreatedAt < toExclusive);
        }

        return query;
    }

    private IQueryable<Row> ApplySort(IQueryable<Row> query, string? sortBy, string? sortOrder)
    {
        // Any sortOrder other than "desc" in any casing, including null, sorts ascending. The
        // sortBy keys are matched case-sensitively, and an unknown or null key falls back to
        // entity name ascending. The createdBy sort uses a correlated lookup of the creator's
        // username, falling back to email when the username is empty. A row whose creator matches
        // no user gets a null key. The billable and expected sorts order by strategy first and
        // then by the Medicare percent.
        var descending = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);

        // The entity id breaks ties, so rows with equal sort values keep one order across pages.
        return (sortBy switch
        {
            "entityName" => descending
                ? query.OrderByDescending(r => r.EntityName)
                : query.OrderBy(r => r.EntityName),
            "dba" => descending ? query.OrderByDescending(r => r.Dba) : query.OrderBy(r => r.Dba),
            "entityType" => descending
                ? query.OrderByDescending(r => r.EntityType)
                : query.OrderBy(r => r.EntityType),
            "billable" => descending
                ? query.OrderByDescending(r => r.BillableStrategy)
                    .ThenByDescending(r => r.BillableMedicarePercent)
                : query.OrderBy(r => r.BillableStrategy)
                    .ThenBy(r => r.BillableMedicarePercent),
            "expected" => descending
                ? query.OrderByDescending(r => r.ExpectedStrategy)
                    .ThenByDescending(r => r.ExpectedMedicarePercent)
                : query.OrderBy(r => r.ExpectedStrategy)
                    .ThenBy(r => r.ExpectedMedicarePercent),
            "createdAt" => descending
                ? query.OrderByDescending(r => r.CreatedAt)
                : query.OrderBy(r => r.CreatedAt),
            "createdBy" => descending
                ? query.OrderByDescending(r => _context.Users
                    .Where(u => u.Id.ToString() == r.CreatedBy)
                    .Select(u => string.IsNullOrEmpty(u.UserName) ? u.Email : u.UserName)
                    .FirstOrDefault())
                : query.OrderBy(r => _context.Users
                    .Where(u => u.Id.ToString() == r.CreatedBy)
                    .Select(u => string.IsNullOrEmpty(u.UserName) ? u.Email : u.UserName)
                    .FirstOrDefault()),
            _ => query.OrderBy(r => r.EntityName),
        }).ThenBy(r => r.EntityId);
    }
}
