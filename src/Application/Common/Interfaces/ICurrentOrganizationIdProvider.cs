namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Resolves the current organization id from the active tenant context.
/// </summary>
public interface ICurrentOrganizationIdProvider {
    /// <summary>
    /// Returns the current tenant's organization id, or null if unresolved.
    /// </summary>
    Task<Guid?> GetCurrentOrganizationIdAsync(CancellationToken cancellationToken = default);
}
