namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Resolves who is calling, for the current request.
/// </summary>
public interface ICurrentUserContextService {
    /// <summary>
    /// Current user's context, or null when no user is signed in.
    /// </summary>
    Task<CurrentUserContextDto?> GetCurrentUserAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the current user's parent, or null if none.
    /// </summary>
    Task<Guid?> GetParentAsync(CancellationToken cancellationToken = default);
}
