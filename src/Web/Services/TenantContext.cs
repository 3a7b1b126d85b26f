using MeldaLix.Application.Common.Interfaces;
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

    public bool BypassTenantFilter { get; set; }
}
