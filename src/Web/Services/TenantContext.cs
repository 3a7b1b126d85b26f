using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Constants;
using MeldaLix.Infrastructure.Identity;

namespace MeldaLix.Web.Services;

/// <summary>
/// The tenant is the organization named in the caller's token, unless set otherwise for this
/// request.
/// </summary>
public class TenantContext : ITenantContext
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private Guid? _organizationId;
    private bool _organizationIdSet;
    private bool? _bypassTenantFilter;

    public TenantContext(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    public Guid? CurrentOrganizationId
    {
        get
        {
            if (_organizationIdSet)
                return _organizationId;
            var claim = _httpContextAccessor.HttpContext?.User.FindFirst(JwtTokenService.OrganizationIdClaimType)?.Value;
            return Guid.TryParse(claim, out var id) ? id : null;
        }
        set
        {
            _organizationId = value;
            _organizationIdSet = true;
        }
    }

    /// <summary>A SuperAdmin caller reaches every organization, unless set otherwise for this request.</summary>
    public bool BypassTenantFilter
    {
        get => _bypassTenantFilter ?? _httpContextAccessor.HttpContext?.User.IsInRole(Roles.SuperAdmin) == true;
        set => _bypassTenantFilter = value;
    }
}
