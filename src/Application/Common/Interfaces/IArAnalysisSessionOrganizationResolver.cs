namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Resolves the tenant <c>OrganizationId</c> for an AR analysis session from its uploader user.
/// Shared by hosted-service background execution and controllers that must set tenant context outside HTTP filters.
/// </summary>
public interface IArAnalysisSessionOrganizationResolver
{
    /// <returns><c>null</c> if missing session, uploader, or user has no organization link.</returns>
    Task<Guid?> GetOrganizationIdAsync(Guid sessionId, CancellationToken cancellationToken = default);
}
