/*
 * Reference row for one ICD code with description, version text, an optional effective range, a
 * billable flag and an active flag.
 */
using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class IcdCode : BaseAuditableEntity
{
    public string Code { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public DateTime? EffectiveStartDate { get; set; }
    public DateTime? EffectiveEndDate { get; set; }
    public bool IsBillable { get; set; }
    public bool IsActive { get; set; }
}
