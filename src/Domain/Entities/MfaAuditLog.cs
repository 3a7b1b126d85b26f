/*
 * One MFA action taken on a target user; the performing user and the organization are nullable,
 * while the target user is required.
 */
using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class MfaAuditLog : BaseAuditableEntity
{
    public Guid? OrganizationId { get; set; }
    public string Action { get; set; } = string.Empty;
    public Guid? PerformedByUserId { get; set; }
    public Guid TargetUserId { get; set; }
    public string? Reason { get; set; }
    public DateTime PerformedAt { get; set; }
}
