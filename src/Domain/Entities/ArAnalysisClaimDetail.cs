using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class ArAnalysisClaimDetail : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public string? PayerName { get; set; }
}
