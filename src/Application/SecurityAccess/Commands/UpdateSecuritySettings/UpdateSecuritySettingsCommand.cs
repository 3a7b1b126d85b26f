using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.SecurityAccess.Commands.UpdateSecuritySettings;

/// <summary>
/// InactivityTimeoutMinutes is the idle time after which the organization's users' sessions end.
/// </summary>
public record UpdateSecuritySettingsCommand(
    Guid OrganizationId,
    bool MfaRequiredForAllUsers,
    string MfaFrequency,
    int InactivityTimeoutMinutes,
    bool DailySessionResetEnabled) : IRequest<Result>;
