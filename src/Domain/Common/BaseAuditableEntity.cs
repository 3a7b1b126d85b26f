namespace MeldaLix.Domain.Common;

/// <summary>
/// Key and audit columns shared by every table; the audit columns are filled by the context on
/// save. CreatedBy holds the creating user's id in text form.
/// </summary>
public abstract class BaseAuditableEntity
{
    public Guid Id { get; set; }
    public DateTime CreatedAt { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public string? UpdatedBy { get; set; }
}
