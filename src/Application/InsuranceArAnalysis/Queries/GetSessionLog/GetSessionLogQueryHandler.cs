using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetSessionLog;

/// <summary>
/// Builds a session's activity log on demand: the events of the session, summarised
/// per pipeline stage. The user-name / email columns on each row are NULL for
/// non-user actors; the query joins them once here so the UI doesn't fan out per row.
/// </summary>
public class GetSessionLogQueryHandler : IRequestHandler<GetSessionLogQuery, Result<ArSessionLogResponseDto>>
{
    private readonly IApplicationDbContext _context;
    private readonly ICurrentUserContextService _userContext;
    private readonly ICurrentOrganizationIdProvider _orgProvider;

    public GetSessionLogQueryHandler(
        IApplicationDbContext context,
        ICurrentUserContextService userContext,
        ICurrentOrganizationIdProvider orgProvider)
    {
        _context = context;
        _userContext = userContext;
        _orgProvider = orgProvider;
    }

    public async Task<Result<ArSessionLogResponseDto>> Handle(GetSessionLogQuery request, CancellationToken cancellationToken)
    {
        // AsNoTracking because the handler only reads; the session is needed for its
        // OrganizationId before any events are loaded.
        var session = await _context.ARAnalysisSessions
            .AsNoTracking()
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);

        // An unknown id yields NotFound before the access check, so this result never depends on
        // the caller's organisation.
        if (session == null)
            return Result<ArSessionLogResponseDto>.NotFound($"Session {request.SessionId} not found");

        var currentUser = await _userContext.GetCurrentUserAsync();
        // Super admins skip the organisation check and can read any session's log.
        if (!currentUser.IsSuperAdmin)
        {
            var orgId = await _orgProvider.GetCurrentOrganizationIdAsync();
            // A session in another organisation returns Forbidden rather than an empty log.
            if (session.OrganizationId != orgId)
                return Result<ArSessionLogResponseDto>.Forbidden();
        }

        // User identity is joined in the same query; only rows with a non-null
        // ActorUserId resolve. AI / system / anonymous rows fall back to NULL.
        var eventsRaw = await _context.ARAnalysisSessionEvents
            .AsNoTracking()
            .Where(e => e.SessionId == request.SessionId)
            .LeftJoin(
                _context.Users.AsNoTracking(),
                e => e.ActorUserId,
                u => (Guid?)u.Id,
                (e, u) => new
                {
                    e.Id,
                    e.EventType,
                    e.Stage,
                    e.ActorUserId,
                    ActorName = u != null ? u.UserName : null,
                    ActorEmail = u != null ? u.Email : null,
                    e.OccurredAt,
                    e.FileName,
                    e.FileKind,
                    e.DetailsJson,
                })
            .OrderBy(e => e.OccurredAt)
            .ToListAsync(cancellationToken);

        // Enums become strings for the DTO; a null FileKind stays null instead of becoming text.
        var events = eventsRaw.Select(e => new ArSessionLogEventDto(
            e.Id,
            e.EventType.ToString(),
            e.Stage,
            e.ActorUserId,
            e.ActorName,
            e.ActorEmail,
            e.OccurredAt,
            e.FileName,
            e.FileKind?.ToString(),
            e.DetailsJson)).ToList();

        // The stage summaries of the session, in the order they were first written.
        var summaries = await _context.ARAnalysisStageSummaries
            .AsNoTracking()
            .Where(s => s.ARAnalysisSessionId == request.SessionId)
            .OrderBy(s => s.CreatedAt)
            .ToListAsync(cancellationToken);
        var stageSummaries = summaries.Select(s => new ArSessionStageSummaryDto(
                s.Stage.ToString(),
                s.RowsAnalyzed,
                s.RowsFlagged,
                s.RowsCorrected,
                s.RowsFinalized,
                s.ItemsNotFound,
                s.ItemsAdded,
                s.ItemsProcessed,
                s.AcknowledgedAt))
            .ToList();

        // A session with no events still succeeds, with an empty summary and an empty event list.
        return Result<ArSessionLogResponseDto>.Success(new ArSessionLogResponseDto(events, stageSummaries));
    }
}
