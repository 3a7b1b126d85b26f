/*
 * Builds one page of AR analysis session list rows. Optional organisation, status, free-text
 * search, date-range and column filters are stacked onto a single IQueryable, then sorted and
 * paged. Because the filters are stacked, they all combine with AND and run as one database query
 * when the page is fetched. After paging, a second query looks up the uploaders on that page and
 * maps each to a display name. If no user row matches, the raw id is shown instead, and the list
 * is returned as a success result.
 */
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisSessions;

public class GetArAnalysisSessionsQueryHandler
    : IRequestHandler<GetArAnalysisSessionsQuery, Result<PaginatedList<ArAnalysisSessionListItemDto>>>
{
    private readonly IApplicationDbContext _context;

    public GetArAnalysisSessionsQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<PaginatedList<ArAnalysisSessionListItemDto>>> Handle(
        GetArAnalysisSessionsQuery request,
        CancellationToken cancellationToken)
    {
        // Normalising first means the same page number and size are used for fetching and are
        // echoed back in the returned list.
        var (pageNumber, pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);
        var query = _context.ARAnalysisSessions.AsQueryable();

        // Each optional filter adds a Where clause, and a null value leaves that field unfiltered.
        if (request.OrganisationId is { } orgId)
            query = query.Where(s => s.OrganizationId == orgId);

        if (request.Status is { } status)
            query = query.Where(s => s.SessionStatus == status);

        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            // The trimmed text is shared by every branch. An exact SearchField name picks a single
            // column, and anything else, including null, falls to the multi-field default.
            var s = request.Search.Trim();
            var searchField = request.SearchField?.Trim();
            switch (searchField)
            {
                case "practiceName":
                    query = query.Where(x => x.PracticeName.Contains(s));
                    break;
                case "processedBy":
                    {
                        // The ids are materialised and parsed into Guids in memory, so the
                        // database query receives them as a list of values.
                        var byUserGuids = GridSearchHelper.CreatedByUserIds(_context, s).ToList().Select(Guid.Parse).ToList();
                        query = query.Where(x => byUserGuids.Contains(x.UploadedByUserId));
                        break;
                    }
                case "sessionStatus":
                    {
                        var matchingStatuses = GridSearchHelper.MatchEnum<ArAnalysisSessionStatus>(s);
                        // When the text matches no status name, Where(x => false) returns an empty
                        // page rather than dropping the filter and returning everything.
                        query = matchingStatuses.Count > 0
                            ? query.Where(x => matchingStatuses.Contains(x.SessionStatus))
                            : query.Where(x => false);
                        break;
                    }
                default:
                    {
                        // An empty SearchFields list means all three columns are searched, OR-ed
                        // together; otherwise only the listed ones are. For example, SearchFields
                        // of just practiceName leaves the user and status lists empty, so those
                        // lookups never run.
                        var fields = GridSearchHelper.ParseSearchFields(request.SearchFields);
                        var any = fields.Count == 0;
                        bool fPractice = any || fields.Contains("practiceName");
                        bool fProcessedBy = any || fields.Contains("processedBy");
                        bool fStatus = any || fields.Contains("sessionStatus");

                        // Lookups run only for columns in play, which avoids an extra users query
                        // when processedBy is not searched.
                        var statusMatches = fStatus ? GridSearchHelper.MatchEnum<ArAnalysisSessionStatus>(s) : [];
                        var processedByGuids = fProcessedBy ? GridSearchHelper.CreatedByUserIds(_context, s).ToList().Select(Guid.Parse).ToList() : [];

                        query = query.Where(x =>
                            (fPractice && x.PracticeName.Contains(s)) ||
                            (fProcessedBy && processedByGuids.Contains(x.UploadedByUserId)) ||
                            (fStatus && statusMatches.Contains(x.SessionStatus)));
                        break;
                    }
            }
        }

        // These bounds compare raw timestamps inclusively, unlike the FilterProcessed dates in
        // ApplyFilters, which are widened to whole days.
        if (request.From is { } fromTs)
            query = query.Where(s => s.UploadedAt >= fromTs);
        if (request.To is { } toTs)
            query = query.Where(s => s.UploadedAt <= toTs);

        query = ApplyFilters(query, request);
        query = ApplySort(query, request.SortBy?.Trim(), request.SortOrder?.Trim());

        // Sorting must come before paging, so each page is a slice of the ordered, filtered set.
        // TotalCount reflects that set before the page is cut.
        var page = await PaginatedList<ARAnalysisSession>.CreateAsync(query, pageNumber, pageSize, cancellationToken);

        // Only uploaders on this page are fetched, in one query per page rather than one per row.
        // UserName is preferred, with Email used when UserName is null.
        var uploaderIds = page.Items.Select(s => s.UploadedByUserId).Distinct().ToList();
        var uploaderNames = await _context.Users
            .Where(u => uploaderIds.Contains(u.Id))
            .ToDictionaryAsync(
                u => u.Id,
                u => u.UserName ?? u.Email,
                cancellationToken);

        // Uploader ids with no matching user row appear as their GUID string in the processed-by
        // column.
        return Result.Success(new PaginatedList<ArAnalysisSessionListItemDto>(
            page.Items.Select(s => new ArAnalysisSessionListItemDto(
                    s.Id,
                    s.SessionName,
                    s.PracticeName,
                    uploaderNames.TryGetValue(s.UploadedByUserId, out var n) ? n : s.UploadedByUserId.ToString(),
                    s.UploadedAt,
                    s.SourceType.ToString(),
                    s.SessionStatus))
                .ToList(),
            page.TotalCount,
            pageNumber,
            pageSize));
    }

    /// <summary>
    /// Applies the grid's column filters as further AND conditions on top of the search and date
    /// bounds, trimming each text value first.
    /// </summary>
    private IQueryable<ARAnalysisSession> ApplyFilters(IQueryable<ARAnalysisSession> query, GetArAnalysisSessionsQuery request)
    {
        if (!string.IsNullOrWhiteSpace(request.FilterPracticeName))
        {
            var needle = request.FilterPracticeName.Trim();
            query = query.Where(s => s.PracticeName.Contains(needle));
        }
        if (!string.IsNullOrWhiteSpace(request.FilterProcessedBy))
        {
            var needle = request.FilterProcessedBy.Trim();
            // The user id query stays an IQueryable, so it is composed into the session query as a
            // subquery rather than run on its own.
            var userIds = _context.Users
                .Where(u => u.UserName != null && u.UserName.Contains(needle) || u.Email.Contains(needle))
                .Select(u => u.Id);
            query = query.Where(s => userIds.Contains(s.UploadedByUserId));
        }
        if (request.FilterProcessedFrom.HasValue)
        {
            // The time part is dropped, so the range starts at midnight of the chosen day in the
            // caller's offset.
            var from = new DateTimeOffset(request.FilterProcessedFrom.Value.Date, request.FilterProcessedFrom.Value.Offset).ToUniversalTime();
            query = query.Where(s => s.UploadedAt >= from);
        }
        if (request.FilterProcessedTo.HasValue)
        {
            // Widening the end date to the next midnight and comparing with < keeps the whole
            // chosen day. A To value of day D at 15:00 becomes 00:00 on D+1 in the caller's offset,
            // so an upload at 23:59 on D still matches.
            var toExclusive = new DateTimeOffset(request.FilterProcessedTo.Value.Date.AddDays(1), request.FilterProcessedTo.Value.Offset).ToUniversalTime();
            query = query.Where(s => s.UploadedAt < toExclusive);
        }
        return query;
    }

    /// <summary>
    /// sortBy is matched by exact, case-sensitive name. An unknown or null value falls back to
    /// newest uploads first, whatever sortOrder says. Any sortOrder other than "desc", compared
    /// case-insensitively, sorts ascending. processedBy sorts by a correlated subquery on the
    /// uploader's name, using Email when UserName is null or empty.
    /// </summary>
    private IQueryable<ARAnalysisSession> ApplySort(IQueryable<ARAnalysisSession> query, string? sortBy, string? sortOrder)
    {
        var desc = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase);
        return sortBy switch
        {
            "practiceName" => desc ? query.OrderByDescending(s => s.PracticeName) : query.OrderBy(s => s.PracticeName),
            "processedBy" => desc
                ? query.OrderByDescending(s => _context.Users
                    .Where(u => u.Id == s.UploadedByUserId)
                    .Select(u => string.IsNullOrEmpty(u.UserName) ? u.Email : u.UserName)
                    .FirstOrDefault())
                : query.OrderBy(s => _context.Users
                    .Where(u => u.Id == s.UploadedByUserId)
                    .Select(u => string.IsNullOrEmpty(u.UserName) ? u.Email : u.UserName)
                    .FirstOrDefault()),
            "uploadedAt" => desc ? query.OrderByDescending(s => s.UploadedAt) : query.OrderBy(s => s.UploadedAt),
            "sessionStatus" => desc ? query.OrderByDescending(s => s.SessionStatus) : query.OrderBy(s => s.SessionStatus),
            _ => query.OrderByDescending(s => s.UploadedAt)
        };
    }
}
