/*
 * Reference row for one CPT/HCPCS code with descriptions, code type, an IsAddOn flag, an optional
 * effective range and an active flag; pure data.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

public class CptHcpcsCode : BaseAuditableEntity
{
    public string Code { get; set; } = string.Empty;
    public string ShortDescription { get; set; } = string.Empty;
    public string? LongDescription { get; set; }
    public CptHcpcsCodeType CodeType { get; set; }
    public bool IsAddOn { get; set; }
    public DateTime? EffectiveStartDate { get; set; }
    public DateTime? EffectiveEndDate { get; set; }
    public bool IsActive { get; set; }
}
