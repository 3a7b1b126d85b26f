using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// One optionally labelled phone number of a payer.
/// </summary>
public class PayerPhone : BaseAuditableEntity
{
    public Guid PayerId { get; set; }
    public string PhoneNumber { get; set; } = string.Empty;
    public string? Label { get; set; }
}
