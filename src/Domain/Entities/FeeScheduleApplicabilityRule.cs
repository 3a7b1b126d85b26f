using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class FeeScheduleApplicabilityRule : BaseAuditableEntity
{
    public Guid? PrimaryFeeScheduleId { get; set; }
}
