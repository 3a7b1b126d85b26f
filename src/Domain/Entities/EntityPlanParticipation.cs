using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class EntityPlanParticipation : BaseAuditableEntity
{
}
