/*
 * Creates or updates an organization's security settings from the command. When the MFA-required
 * flag changes, the new flag is copied onto each user of that organization except its primary
 * administrator. Turning MFA off also clears each affected user's authenticator key, two-factor
 * flag and MFA timestamps. The settings and any user edits, including a newly added settings row,
 * are persisted by the single SaveChangesAsync call at the end.
 */
namespace MeldaLix.Application.SecurityAccess.Commands.UpdateSecuritySettings;

using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;

public class UpdateSecuritySettingsCommandHandler : IRequestHandler<UpdateSecuritySettingsCommand, Result>
{
    private readonly IApplicationDbContext _context;

    public UpdateSecuritySettingsCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result> Handle(UpdateSecuritySettingsCommand request, CancellationToken cancellationToken)
    {
        var settings = await _context.OrganizationSettings
            .FirstOrDefaultAsync(s => s.OrganizationId == request.OrganizationId, cancellationToken);

        // A missing row is created here, so its default MfaRequiredForAllUsers becomes the
        // previous value compared below.
        if (settings == null)
        {
            settings = new OrganizationSetting { OrganizationId = request.OrganizationId };
            _context.OrganizationSettings.Add(settings);
        }

        var previousMfaRequired = settings.MfaRequiredForAllUsers;

        settings.MfaRequiredForAllUsers = request.MfaRequiredForAllUsers;
        settings.MfaFrequency = request.MfaFrequency;
        settings.InactivityTimeoutMinutes = request.InactivityTimeoutMinutes;
        settings.DailySessionResetEnabled = request.DailySessionResetEnabled;

        // Users are touched only when the flag actually changes, so resaving the same value leaves
        // user MFA state as it is.
        if (previousMfaRequired != request.MfaRequiredForAllUsers)
        {
            // IgnoreQueryFilters lets this query and the users query reach the organization and
            // its users even where global query filters would hide them.
            var primaryAdminUserId = await _context.Organizations
                .IgnoreQueryFilters()
                .Where(o => o.Id == request.OrganizationId)
                .Select(o => o.PrimaryAdministratorUserId)
                .FirstOrDefaultAsync(cancellationToken);

            var users = await _context.Users
                .IgnoreQueryFilters()
                .Where(u => u.OrganizationId == request.OrganizationId)
                .ToListAsync(cancellationToken);

            foreach (var user in users)
            {
                // When the organization has no primary administrator id, no user is skipped.
                if (primaryAdminUserId.HasValue && user.Id == primaryAdminUserId.Value)
                    continue;

                user.IsAdmin2FaConfigured = request.MfaRequiredForAllUsers;

                if (!request.MfaRequiredForAllUsers)
                {
                    user.AuthenticatorKey = null;
                    user.IsTwoFactorEnabled = false;
                    user.MfaEnrolledAt = null;
                    user.LastMfaVerifiedAt = null;
                }
            }
        }

        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }
}
