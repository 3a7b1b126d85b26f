namespace MeldaLix.Application.Common.Models;

/// <summary>
/// Audit fields shown on every detail view; the creator's id is resolved to a display name.
/// </summary>
public abstract record AuditableDetailDto
{
    public DateTime CreatedAt { get; init; }
    public DateTime? UpdatedAt { get; init; }
    public string? CreatedByName { get; init; }
}
