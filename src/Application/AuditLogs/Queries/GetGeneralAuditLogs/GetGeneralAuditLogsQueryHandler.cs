/*
 * Returns one page of an organization's general audit log entries, newest first, optionally
 * narrowed by an exact action and a free-text search. An untracked query is built step by step,
 * projected to DTOs carrying the performing user's name and email, then paged by PaginatedList.
 */
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.AuditLogs.Queries.GetGeneralAuditLogs;

public class GetGeneralAuditLogsQueryHandler : IRequestHandler<GetGeneralAuditLogsQuery, PaginatedList<GeneralAuditLogDto>>
{
    private readonly IApplicationDbContext _context;

    public GetGeneralAuditLogsQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<GeneralAuditLogDto>> Handle(GetGeneralAuditLogsQuery request, CancellationToken cancellationToken)
    {
        // The normalized values, not the raw request ones, are what paging uses.
        var (pageNumber, pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        var query = _context.GeneralAuditLogs
            .AsNoTracking()
            .Where(l => l.OrganizationId == request.OrganizationId);

        if (!string.IsNullOrWhiteSpace(request.Action))
        {
            // Whitespace-only actions skip the filter; " Create " matches "Create".
            var action = request.Action.Trim();
            query = query.Where(l => l.Action == action);
        }

        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var search = request.Search.Trim();
            // A row matches if any field contains the text; the null check keeps user-less entries
            // searchable by their other fields.
            query = query.Where(l =>
                l.Summary.Contains(search) ||
                l.EntityName.Contains(search) ||
                l.Action.Contains(search) ||
                (l.PerformedByUser != null && (
                    l.PerformedByUser.UserName.Contains(search) ||
                    l.PerformedByUser.Email.Contains(search))));
        }

        // Ordering precedes paging so pages slice the newest-first sequence.
        var projected = query
            .OrderByDescending(l => l.PerformedAt)
            .Select(l => new GeneralAuditLogDto(
                l.Id,
                l.EntityName,
                l.EntityId,
                l.Action,
                l.Summary,
                l.PerformedByUser != null ? l.PerformedByUser.UserName : null,
                l.PerformedByUser != null ? l.PerformedByUser.Email : null,
                l.PerformedAt));

        return await PaginatedList<GeneralAuditLogDto>.CreateAsync(projected, pageNumber, pageSize, cancellationToken);
    }
}
