/*
 * Looks up a user's inactivity timeout in two queries: first the user's nullable organization id,
 * then that organization's settings row. A missing user, a user with no organization, and an
 * organization with no settings row all fall back to 30 minutes.
 */
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Identity;

/// <summary>
/// The inactivity timeout of the user's organization settings, else the settings' default.
/// </summary>
public class SessionSettingsService : ISessionSettingsService
{
    public const int DefaultInactivityTimeoutMinutes = 30;

    private readonly IApplicationDbContext _context;

    public SessionSettingsService(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<int> GetInactivityTimeoutMinutesAsync(Guid userId, CancellationToken cancellationToken = default)
    {
        var organizationId = await _context.Users
            .Where(u => u.Id == userId)
            .Select(u => u.OrganizationId)
            .FirstOrDefaultAsync(cancellationToken);

        if (organizationId == null)
            return DefaultInactivityTimeoutMinutes;

        // The cast to int? makes FirstOrDefaultAsync give null rather than 0 when no settings row
        // exists, so the ?? fallback tells absence apart from a stored value.
        return await _context.OrganizationSettings
            .Where(s => s.OrganizationId == organizationId.Value)
            .Select(s => (int?)s.InactivityTimeoutMinutes)
            .FirstOrDefaultAsync(cancellationToken) ?? DefaultInactivityTimeoutMinutes;
    }
}
