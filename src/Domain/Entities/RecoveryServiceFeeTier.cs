/*
 * An organization's labelled recovery service fee tier: a fee percentage for a span of months from
 * FromMonths to an optional ToMonths.
 */
using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class RecoveryServiceFeeTier : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public string Label { get; set; } = string.Empty;
    public int FromMonths { get; set; }
    public int? ToMonths { get; set; }
    public decimal FeePct { get; set; }
    public int SortOrder { get; set; }
}
