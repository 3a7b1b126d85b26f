using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Identity;

/// <summary>
/// A session lasts while the user has an open UserSession (from sign-in until logout) and has made
/// a call within the timeout; an inactive session is ended, and so is one begun on an earlier (UTC)
/// day when the organization's daily session reset is on.
/// </summary>
public class UserLastAccessService : IUserLastAccessService
{
    private readonly IApplicationDbContext _context;
    private readonly TimeProvider _timeProvider;

    public UserLastAccessService(IApplicationDbContext context, TimeProvider timeProvider)
    {
        _context = context;
        _timeProvider = timeProvider;
    }

    public async Task<InactivityCheckResult> CheckAndUpdateLastAccessAsync(Guid userId, int timeoutMinutes, CancellationToken cancellationToken = default)
    {
        var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        if (user == null)
            return InactivityCheckResult.UserNotFound;

        var openSessions = await _context.UserSessions
            .Where(s => s.UserId == userId && s.EndedAt == null)
            .ToListAsync(cancellationToken);
        if (openSessions.Count == 0)
            return InactivityCheckResult.Expired;

        var now = _timeProvider.GetUtcNow().UtcDateTime;
        var idle = user.LastAccessAt.HasValue && now - user.LastAccessAt.Value > TimeSpan.FromMinutes(timeoutMinutes);
        if (idle || (openSessions.All(s => s.StartedAt < now.Date) && await DailySessionResetAsync(user.OrganizationId, cancellationToken)))
        {
            foreach (var session in openSessions)
                session.EndedAt = now;
            await _context.SaveChangesAsync(cancellationToken);
            return InactivityCheckResult.Expired;
        }

        user.LastAccessAt = now;
        await _context.SaveChangesAsync(cancellationToken);
        return InactivityCheckResult.Allowed;
    }

    private Task<bool> DailySessionResetAsync(Guid? organizationId, CancellationToken cancellationToken)
    {
        return _context.OrganizationSettings.AnyAsync(s => s.OrganizationId == organizationId && s.DailySessionResetEnabled, cancellationToken);
    }
}
