/*
 * Pairs a primary and a secondary procedure code with a reduction factor, a rule type, a modifier
 * 59 override flag, an optional date window and an active flag; nothing here applies the rule.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

public class BundlingReductionRule : BaseAuditableEntity
{
    public string PrimaryCptCode { get; set; } = string.Empty;
    public string SecondaryCptCode { get; set; } = string.Empty;
    public decimal ReductionFactor { get; set; }
    public bool Modifier59Override { get; set; }
    public BundlingReductionRuleType RuleType { get; set; }
    public string? RuleName { get; set; }
    public DateTime? EffectiveStartDate { get; set; }
    public DateTime? EffectiveEndDate { get; set; }
    public bool IsActive { get; set; }
}
