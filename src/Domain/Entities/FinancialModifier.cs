/*
 * A modifier code paired with a decimal factor, an optional description, an optional date window
 * and an active flag.
 */
using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class FinancialModifier : BaseAuditableEntity
{
    public string ModifierCode { get; set; } = string.Empty;
    public decimal Factor { get; set; }
    public string? Description { get; set; }
    public DateTime? EffectiveStartDate { get; set; }
    public DateTime? EffectiveEndDate { get; set; }
    public bool IsActive { get; set; }
}
