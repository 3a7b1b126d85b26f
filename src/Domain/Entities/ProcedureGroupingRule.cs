/*
 * Each row places one CPT or HCPCS code in a named group, with a sort order, an optional effective
 * date window and an active flag.
 */
using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class ProcedureGroupingRule : BaseAuditableEntity
{
    public string GroupCode { get; set; } = string.Empty;
    public string GroupName { get; set; } = string.Empty;
    public string CptHcpcsCode { get; set; } = string.Empty;
    public int SortOrder { get; set; }
    public DateTime? EffectiveStartDate { get; set; }
    public DateTime? EffectiveEndDate { get; set; }
    public bool IsActive { get; set; }
}
