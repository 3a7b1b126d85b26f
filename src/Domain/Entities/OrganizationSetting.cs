using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class OrganizationSetting : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public int InactivityTimeoutMinutes { get; set; }
}
