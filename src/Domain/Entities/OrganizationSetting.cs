using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// An organization's security settings; one row per organization.
/// </summary>
public class OrganizationSetting : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public bool MfaRequiredForAllUsers { get; set; }
    public string MfaFrequency { get; set; } = string.Empty;
    public int InactivityTimeoutMinutes { get; set; }
    public bool DailySessionResetEnabled { get; set; }
}
