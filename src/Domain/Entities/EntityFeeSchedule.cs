using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// One entity's fee schedule set-up: for billable and for expected amounts, either a Medicare
/// percent or a custom fee schedule whose lines are kept by kind.
/// </summary>
public class EntityFeeSchedule : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public Guid EntityId { get; set; }
    public Entity Entity { get; set; } = null!;

    public CommercialInStrategy BillableCommercialInStrategy { get; set; }
    public decimal? BillableMedicarePercent { get; set; }
    public string? BillableCustomFsFileName { get; set; }

    public CommercialInStrategy ExpectedCommercialInStrategy { get; set; }
    public decimal? ExpectedMedicarePercent { get; set; }
    public string? ExpectedCustomFsFileName { get; set; }

    public ICollection<EntityFeeScheduleCustomLine> CustomLines { get; set; } = new List<EntityFeeScheduleCustomLine>();
}
