using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// Reads the session and its uploader past the tenant filter, which is what a run outside a
/// request has to do before it knows its tenant.
/// </summary>
public class ArAnalysisSessionOrganizationResolver : IArAnalysisSessionOrganizationResolver
{
    private readonly IApplicationDbContext _context;
    private readonly ITenantContext _tenantContext;

    public ArAnalysisSessionOrganizationResolver(IApplicationDbContext context, ITenantContext tenantContext)
    {
        _context = context;
        _tenantContext = tenantContext;
    }

    public async Task<Guid?> GetOrganizationIdAsync(Guid sessionId, CancellationToken cancellationToken = default)
    {
        var bypass = _tenantContext.BypassTenantFilter;
        _tenantContext.BypassTenantFilter = true;
        try
        {
            return await _context.ARAnalysisSessions.AsNoTracking()
                .Where(s => s.Id == sessionId)
                .Join(_context.Users.AsNoTracking(), s => s.UploadedByUserId, u => u.Id, (s, u) => u.OrganizationId)
                .FirstOrDefaultAsync(cancellationToken);
        }
        finally
        {
            _tenantContext.BypassTenantFilter = bypass;
        }
    }
}
