/*
 * Mutable tenant scope: current organization id and a flag to skip tenant filtering.
 */
namespace MeldaLix.Application.Common.Interfaces;

public interface ITenantContext {
    Guid? CurrentOrganizationId { get; set; }
    bool BypassTenantFilter { get; set; }
}
