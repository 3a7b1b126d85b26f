namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Checks the session against the inactivity timeout and also records the access.
/// </summary>
public interface IUserLastAccessService
{
    /// <summary>
    /// Checks if user session is still valid based on inactivity timeout.
    /// Returns InactivityCheckResult indicating what action should be taken.
    /// </summary>
    Task<InactivityCheckResult> CheckAndUpdateLastAccessAsync(
        Guid userId,
        int timeoutMinutes,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Outcome of an inactivity check; only Allowed means the session may continue.
/// </summary>
public enum InactivityCheckResult
{
    Allowed,        // Session is valid, last access updated
    Expired,        // Session expired due to inactivity
    UserNotFound    // User does not exist
}
