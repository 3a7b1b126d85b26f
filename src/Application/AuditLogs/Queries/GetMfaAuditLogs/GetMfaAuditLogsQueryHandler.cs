/*
 * Serves one page of an organization's MFA audit entries. The handler clamps the paging input and
 * keeps only the organization's logs. It left-joins each log to its performing user and its target
 * user, then applies an optional search filter and orders the rows newest first. Each row is
 * projected to a list item. Everything stays an unexecuted query until PaginatedList.CreateAsync
 * counts it and fetches the page.
 */
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.AuditLogs.Queries.GetMfaAuditLogs;

/// <summary>
/// One page of an organization's MFA audit entries, newest first, with the acting and the target
/// user's names; the search matches action, reason and either user's name or e-mail.
/// </summary>
public class GetMfaAuditLogsQueryHandler : IRequestHandler<GetMfaAuditLogsQuery, PaginatedList<MfaAuditLogListItemDto>>
{
    private readonly IApplicationDbContext _context;

    public GetMfaAuditLogsQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<MfaAuditLogListItemDto>> Handle(GetMfaAuditLogsQuery request, CancellationToken cancellationToken)
    {
        // Out-of-range input is clamped before any query runs: page 0 with size 500 becomes page 1
        // with size 100, so the Skip in CreateAsync starts at 0 rather than a negative offset.
        var (pageNumber, pageSize) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        // Each from/Where/DefaultIfEmpty pair is a left join, so a log whose user id matches no
        // user still appears, with By or Target null.
        var query =
            from l in _context.MfaAuditLogs.AsNoTracking()
            where l.OrganizationId == request.OrganizationId
            from performer in _context.Users.Where(u => u.Id == l.PerformedByUserId).DefaultIfEmpty()
            from target in _context.Users.Where(u => u.Id == l.TargetUserId).DefaultIfEmpty()
            select new { Log = l, By = performer, Target = target };

        // Null, empty or whitespace-only search text skips the filter, leaving every log of the
        // organization.
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var search = request.Search.Trim();
            // The null checks stop a log with no reason, a user with no user name, or a missing
            // joined user from dereferencing null; the branches are OR-ed, so one hit is enough.
            query = query.Where(x =>
                x.Log.Action.Contains(search) ||
                (x.Log.Reason != null && x.Log.Reason.Contains(search)) ||
                (x.By != null && ((x.By.UserName != null && x.By.UserName.Contains(search)) || x.By.Email.Contains(search))) ||
                (x.Target != null && ((x.Target.UserName != null && x.Target.UserName.Contains(search)) || x.Target.Email.Contains(search))));
        }

        // Ordering comes before paging so that Skip and Take cut pages out of the newest-first
        // sequence; a user without a user name shows the e-mail, and a missing user gives null
        // despite the null-forgiving operator.
        var projected = query
            .OrderByDescending(x => x.Log.PerformedAt)
            .Select(x => new MfaAuditLogListItemDto(
                x.Log.Id,
                x.Log.Action,
                x.By != null ? x.By.UserName ?? x.By.Email : null!,
                x.By != null ? x.By.Email : null!,
                x.Target != null ? x.Target.UserName ?? x.Target.Email : null!,
                x.Target != null ? x.Target.Email : null!,
                x.Log.Reason,
                x.Log.PerformedAt));

        // CreateAsync issues two reads: a count of all matching rows, then the requested page.
        return await PaginatedList<MfaAuditLogListItemDto>.CreateAsync(projected, pageNumber, pageSize, cancellationToken);
    }
}
