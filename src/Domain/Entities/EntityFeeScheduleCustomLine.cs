/*
 * One line of an entity fee schedule, linked by EntityFeeScheduleId; Kind tags each line, so lines
 * of both amount kinds share one collection.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

public class EntityFeeScheduleCustomLine : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public Guid EntityFeeScheduleId { get; set; }
    public EntityFeeScheduleAmountKind Kind { get; set; }
    public string Cpt { get; set; } = string.Empty;
    public string? Modifier { get; set; }
    public decimal? RelativeValue { get; set; }
    public decimal Fee { get; set; }
}
