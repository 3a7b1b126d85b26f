/*
 * Answers a paged fee-schedule list request. It builds a read-only EF Core query over fee
 * schedules with their adopted schedule loaded, then narrows it by the top-level filters, an
 * optional free-text search and the per-column grid filters, all combined with AND. The query is
 * then sorted and paged in the database. Creator display names are resolved only for the rows on
 * the returned page before the entities are mapped to DTOs. Handle wraps HandleCore so that any
 * failure is logged with the request's filter values and rethrown, while cancellations pass
 * through without being logged.
 */
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeSchedules;

public class GetFeeSchedulesQueryHandler : IRequestHandler<GetFeeSchedulesQuery, PaginatedList<FeeScheduleDto>>
{
    private readonly IApplicationDbContext _context;
    private readonly ILogger<GetFeeSchedulesQueryHandler> _logger;

    public GetFeeSchedulesQueryHandler(IApplicationDbContext context, ILogger<GetFeeSchedulesQueryHandler> logger)
    {
        _context = context;
        _logger = logger;
    }

    /// <summary>
    /// Cancellation is excluded by the exception filter, so an aborted request is not logged as an
    /// error; every other exception is logged with the request values and rethrown by the bare
    /// throw, which keeps the original stack trace.
    /// </summary>
    public async Task<PaginatedList<FeeScheduleDto>> Handle(GetFeeSchedulesQuery request, CancellationToken cancellationToken)
    {
        try
        {
            return await HandleCore(request, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex,
                "GetFeeSchedules failed. Category={Category}, State={State}, Status={Status}, Year={Year}, Search={Search}, PageNumber={PageNumber}, PageSize={PageSize}",
                request.Category, request.State, request.Status, request.Year, request.Search,
                request.PageNumber, request.PageSize);
            throw;
        }
    }

    private async Task<PaginatedList<FeeScheduleDto>> HandleCore(GetFeeSchedulesQuery request, CancellationToken cancellationToken)
    {
        // The normalized page and size, not the raw request values, drive the paging below and are
        // echoed back in the returned list.
        var (page, pageSize) = Common.Constants.PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        // AsNoTracking fits this read-only path. Include loads the adopted schedule so that the
        // DTO mapping can read its code after the query has run. AsQueryable gives the variable
        // the IQueryable type that the Where reassignments below need.
        var query = _context.FeeSchedules
            .AsNoTracking()
            .Include(f => f.AdoptFeeSchedule)
            .AsQueryable();

        if (request.Category.HasValue)
            query = query.Where(f => f.Category == request.Category.Value);

        if (!string.IsNullOrWhiteSpace(request.State))
            query = query.Where(f => f.State == request.State);

        if (request.Status.HasValue)
            query = query.Where(f => f.Status == request.Status.Value);

        // Keeps schedules whose Years collection contains the requested year, so a schedule
        // covering several years matches any one of them.
        if (request.Year.HasValue)
            query = query.Where(f => f.Years.Contains(request.Year.Value));

        // The search runs only for non-blank text, and it is trimmed first, so " abc " searches
        // for "abc". A recognized SearchField limits the search to that one column. A null or
        // unrecognized SearchField falls to the default branch, which searches the columns listed
        // in SearchFields.
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var search = request.Search.Trim();
            // Single-field shortcut.
            var field = request.SearchField?.Trim();
            // Case labels are compared ordinally and case-sensitively against the trimmed field
            // name, so "State" reaches the default branch rather than the "state" case.
            switch (field)
            {
                case "scheduleId":
                    query = query.Where(f => f.ScheduleCode != null && f.ScheduleCode.Contains(search));
                    break;
                case "adoptFeeScheduleId":
                    query = query.Where(f => f.AdoptFeeSchedule != null && f.AdoptFeeSchedule.ScheduleCode != null && f.AdoptFeeSchedule.ScheduleCode.Contains(search));
                    break;
                case "state":
                    query = query.Where(f => f.State != null && f.State.Contains(search));
                    break;
                case "geoType":
                    // If the text matches no enum value, Where(f => false) returns no rows.
                    // Without it the search would be dropped and every row would come back.
                    var matchingGeoTypes = GridSearchHelper.MatchEnum<FeeScheduleGeoType>(search);
                    query = matchingGeoTypes.Count > 0
                        ? query.Where(f => matchingGeoTypes.Contains(f.GeoType))
                        : query.Where(f => false);
                    break;
                case "geoCode":
                    query = query.Where(f => f.GeoCode != null && f.GeoCode.Contains(search));
                    break;
                case "geoName":
                    query = query.Where(f => f.GeoName != null && f.GeoName.Contains(search));
                    break;
                case "billingType":
                    var matchingBillingTypes = GridSearchHelper.MatchEnum<BillingType>(search);
                    query = matchingBillingTypes.Count > 0
                        ? query.Where(f => matchingBillingTypes.Contains(f.BillingType))
                        : query.Where(f => false);
                    break;
                case "createdBy":
                    // Keeps only rows whose CreatedBy is among the user ids matching the search
                    // text; rows with no creator are excluded.
                    var userIds = GridSearchHelper.CreatedByUserIds(_context, search);
                    query = query.Where(f => f.CreatedBy != null && userIds.Contains(f.CreatedBy));
                    break;
                default:
                    // Match any of the selected fields (all fields when none are selected).
                    var fields = GridSearchHelper.ParseSearchFields(request.SearchFields);
                    // An empty selection switches every field on. For example, if
                    // ParseSearchFields yields only "state", then only fState is true and the
                    // predicate below reduces to the State substring check.
                    bool all = fields.Count == 0;
                    bool fScheduleId = all || fields.Contains("scheduleId");
                    bool fAdoptFs = all || fields.Contains("adoptFeeScheduleId");
                    bool fState = all || fields.Contains("state");
                    bool fGeoType = all || fields.Contains("geoType");
                    bool fGeoCode = all || fields.Contains("geoCode");
                    bool fGeoName = all || fields.Contains("geoName");
                    bool fBillingType = all || fields.Contains("billingType");
                    bool fCreatedBy = all || fields.Contains("createdBy");

                    // Enum matches and user ids are computed only for enabled fields. Unlike the
                    // single-field cases, an empty match list just makes that clause false, and
                    // other fields can still match the row.
                    var geoTypeMatches = fGeoType ? GridSearchHelper.MatchEnum<FeeScheduleGeoType>(search) : new List<FeeScheduleGeoType>();
                    var billingTypeMatches = fBillingType ? GridSearchHelper.MatchEnum<BillingType>(search) : new List<BillingType>();
                    var createdByIds = fCreatedBy
                        ? GridSearchHelper.CreatedByUserIds(_context, search).ToList()
                        : new List<string>();

                    // A row is kept when any enabled field matches. Clauses for disabled fields
                    // begin with a false flag and contribute nothing.
                    query = query.Where(f =>
                        (fScheduleId && f.ScheduleCode != null && f.ScheduleCode.Contains(search)) ||
                        (fAdoptFs && f.AdoptFeeSchedule != null && f.AdoptFeeSchedule.ScheduleCode != null && f.AdoptFeeSchedule.ScheduleCode.Contains(search)) ||
                        (fState && f.State != null && f.State.Contains(search)) ||
                        (fGeoCode && f.GeoCode != null && f.GeoCode.Contains(search)) ||
                        (fGeoName && f.GeoName != null && f.GeoName.Contains(search)) ||
                        (fGeoType && geoTypeMatches.Contains(f.GeoType)) ||
                        (fBillingType && billingTypeMatches.Contains(f.BillingType)) ||
                        (fCreatedBy && f.CreatedBy != null && createdByIds.Contains(f.CreatedBy)));
                    break;
            }
        }

        // Column filters are applied after the search, so both must hold for a row to be kept.
        query = ApplyFilters(query, request);

        // Sorting happens before paging so that each page is a stable slice of one ordering.
        // CreateAsync supplies both the page's items and the total count across all pages.
        var result = await PaginatedList<FeeSchedule>.CreateAsync(
            ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim()),
            page,
            pageSize,
            cancellationToken);

        // Names are looked up only for the creators on this page, which keeps the lookup bounded
        // by the page size rather than by the table size.
        var resolveName = await CreatedByNameResolver.BuildAsync(_context, result.Items.Select(f => f.CreatedBy), cancellationToken);

        var dtos = result.Items.Select(f => new FeeScheduleDto(
            f.Id, f.ScheduleCode, f.Category, f.State, f.GeoType, f.GeoCode, f.GeoName,
            f.BillingType, f.Years, f.Quarters, f.CalculationModel, f.AdoptFeeSchedule?.ScheduleCode,
            f.MultiplierPct, f.FallbackCategory, f.Status, f.Source, f.Notes)
        {
            CreatedAt = f.CreatedAt,
            UpdatedAt = f.UpdatedAt,
            CreatedByName = resolveName(f.CreatedBy),
        }).ToList();

        // The DTO list carries the entity query's total count together with the normalized page
        // and size, so clients see the values that were actually used.
        return new PaginatedList<FeeScheduleDto>(dtos, result.TotalCount, page, pageSize);
    }

    /// <summary>
    /// Each non-blank text filter is trimmed and matched as a substring, and rows with a null
    /// column are excluded. Enum and year filters match exactly. All conditions are ANDed onto the
    /// incoming query.
    /// </summary>
    private IQueryable<FeeSchedule> ApplyFilters(IQueryable<FeeSchedule> query, GetFeeSchedulesQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterScheduleCode))
        {
            var v = request.FilterScheduleCode.Trim();
            query = query.Where(f => f.ScheduleCode != null && f.ScheduleCode.Contains(v));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterAdoptFeeScheduleId))
        {
            var v = request.FilterAdoptFeeScheduleId.Trim();
            query = query.Where(f => f.AdoptFeeSchedule != null && f.AdoptFeeSchedule.ScheduleCode != null && f.AdoptFeeSchedule.ScheduleCode.Contains(v));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterState))
        {
            var v = request.FilterState.Trim();
            query = query.Where(f => f.State != null && f.State.Contains(v));
        }

        if (request.FilterGeoType.HasValue)
        {
            query = query.Where(f => f.GeoType == request.FilterGeoType.Value);
        }

        if (!string.IsNullOrWhiteSpace(request.FilterGeoCode))
        {
            var v = request.FilterGeoCode.Trim();
            query = query.Where(f => f.GeoCode != null && f.GeoCode.Contains(v));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterGeoName))
        {
            var v = request.FilterGeoName.Trim();
            query = query.Where(f => f.GeoName != null && f.GeoName.Contains(v));
        }

        if (request.FilterBillingType.HasValue)
        {
            query = query.Where(f => f.BillingType == request.FilterBillingType.Value);
        }

        if (request.FilterEffectiveYear.HasValue)
        {
            query = query.Where(f => f.Years.Contains(request.FilterEffectiveYear.Value));
        }

        if (!string.IsNullOrWhiteSpace(request.FilterCreatedBy))
        {
            var v = request.FilterCreatedBy.Trim();
            // This user query is left unmaterialized, so the Contains check below is composed into
            // the same database query. It matches a user name or an email containing the text, and
            // it converts ids to strings so they can be compared with CreatedBy.
            var userIds = _context.Users
                .Where(u => (u.UserName != null && u.UserName.Contains(v)) || u.Email.Contains(v))
                .Select(u => u.Id.ToString());
            query = query.Where(f => f.CreatedBy != null && userIds.Contains(f.CreatedBy));
        }

        if (request.FilterCreatedFrom.HasValue)
        {
            // Truncating to the date makes the lower bound inclusive from midnight of that day,
            // whatever time of day was supplied.
            var from = request.FilterCreatedFrom.Value.Date;
            query = query.Where(f => f.CreatedAt >= from);
        }

        if (request.FilterCreatedTo.HasValue)
        {
            // The end day is included in full by moving to midnight of the following day and
            // comparing with <. For example, a value at 14:30 on some day becomes 00:00 of the
            // next day, so records from late on the chosen day still match.
            var toExclusive = request.FilterCreatedTo.Value.Date.AddDays(1);
            query = query.Where(f => f.CreatedAt < toExclusive);
        }

        return query;
    }

    /// <summary>
    /// The "effectiveYear" key orders by each schedule's latest year, and a schedule with no years
    /// sorts by the element type's default. The "createdBy" key delegates ordering to
    /// OrderByCreatedByName.
    /// </summary>
    private IQueryable<FeeSchedule> ApplySort(IQueryable<FeeSchedule> query, string? sortBy, string? sortOrder)
    {
        // Only "desc", in any letter case, sorts descending; null, "asc" or any other value sorts
        // ascending.
        var descending = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);

        // Sort keys are matched case-sensitively; an unknown key uses the default order. The id
        // breaks ties, so rows with equal sort values keep one order across pages.
        return (sortBy switch
        {
            "scheduleId" => descending
                ? query.OrderByDescending(f => f.ScheduleCode)
                : query.OrderBy(f => f.ScheduleCode),

            "adoptFeeScheduleId" => descending
                ? query.OrderByDescending(f => f.AdoptFeeSchedule != null ? f.AdoptFeeSchedule.ScheduleCode : null)
                : query.OrderBy(f => f.AdoptFeeSchedule != null ? f.AdoptFeeSchedule.ScheduleCode : null),

            "state" => descending
                ? query.OrderByDescending(f => f.State)
                : query.OrderBy(f => f.State),

            "geoType" => descending
                ? query.OrderByDescending(f => f.GeoType)
                : query.OrderBy(f => f.GeoType),

            "geoCode" => descending
                ? query.OrderByDescending(f => f.GeoCode)
                : query.OrderBy(f => f.GeoCode),

            "geoName" => descending
                ? query.OrderByDescending(f => f.GeoName)
                : query.OrderBy(f => f.GeoName),

            "billingType" => descending
                ? query.OrderByDescending(f => f.BillingType)
                : query.OrderBy(f => f.BillingType),

            "effectiveYear" => descending
                ? query.OrderByDescending(f => f.Years.OrderByDescending(y => y).FirstOrDefault())
                : query.OrderBy(f => f.Years.OrderByDescending(y => y).FirstOrDefault()),

            "status" => descending
                ? query.OrderByDescending(f => f.Status)
                : query.OrderBy(f => f.Status),

            "createdAt" => descending
                ? query.OrderByDescending(f => f.CreatedAt)
                : query.OrderBy(f => f.CreatedAt),

            "createdBy" => query.OrderByCreatedByName(_context, descending),

            // Default: category → state → createdAt DESC (newest first) → id.
            _ => query.OrderBy(f => f.Category)
                      .ThenBy(f => f.State)
                      .ThenByDescending(f => f.CreatedAt)
                      .ThenBy(f => f.Id)
        }).ThenBy(f => f.Id);
    }
}
