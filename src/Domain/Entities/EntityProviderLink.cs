using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class EntityProviderLink : BaseAuditableEntity
{
}
