/*
 * Reads one organization's security settings from the database without change tracking and returns
 * them as a successful result, falling back to fixed defaults when no settings row exists.
 */
using MediatR;
using Ardalis.Result;
using Microsoft.EntityFrameworkCore;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Application.SecurityAccess.Queries.GetSecuritySettings;

public class GetSecuritySettingsQueryHandler : IRequestHandler<GetSecuritySettingsQuery, Result<SecuritySettingsDto>>
{
    private readonly IApplicationDbContext _context;

    public GetSecuritySettingsQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<SecuritySettingsDto>> Handle(
        GetSecuritySettingsQuery request,
        CancellationToken cancellationToken)
    {
        var settings = await _context.OrganizationSettings
            .AsNoTracking()
            .FirstOrDefaultAsync(s => s.OrganizationId == request.OrganizationId, cancellationToken);

        if (settings == null)
        {
            // A missing row is not treated as an error: the defaults mean MFA is not required, the
            // frequency is "OnceEvery24Hours", the inactivity timeout is 30 minutes and there is
            // no daily reset, in the same argument order as the mapping below.
            return Result.Success(new SecuritySettingsDto(false, "OnceEvery24Hours", 30, false));
        }

        return Result.Success(new SecuritySettingsDto(
            settings.MfaRequiredForAllUsers,
            settings.MfaFrequency,
            settings.InactivityTimeoutMinutes,
            settings.DailySessionResetEnabled));
    }
}
