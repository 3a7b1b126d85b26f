/*
 * Hands out the tenant context's current organization id through an async interface as an
 * already-completed task; it is null whenever the tenant context holds none.
 */
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Infrastructure.Identity;

public class CurrentOrganizationIdProvider : ICurrentOrganizationIdProvider
{
    private readonly ITenantContext _tenantContext;

    public CurrentOrganizationIdProvider(ITenantContext tenantContext)
    {
        _tenantContext = tenantContext;
    }

    public Task<Guid?> GetCurrentOrganizationIdAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult(_tenantContext.CurrentOrganizationId);
    }
}
