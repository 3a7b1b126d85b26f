/*
 * Looks up a user's inactivity timeout, in whole minutes, by user id.
 */
namespace MeldaLix.Application.Common.Interfaces;

public interface ISessionSettingsService
{
    Task<int> GetInactivityTimeoutMinutesAsync(Guid userId, CancellationToken cancellationToken = default);
}
