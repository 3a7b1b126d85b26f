using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class User : BaseAuditableEntity
{
    public string? UserName { get; set; }
    public string Email { get; set; } = string.Empty;
    public Guid? OrganizationId { get; set; }
}
