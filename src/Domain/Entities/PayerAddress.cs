using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class PayerAddress : BaseAuditableEntity
{
    /// <summary>
    /// Only PayerId, with no navigation back to the payer. Label may be null.
    /// </summary>
    public Guid PayerId { get; set; }
    public string AddressLine1 { get; set; } = string.Empty;
    public string? AddressLine2 { get; set; }
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string Zip { get; set; } = string.Empty;
    public string? Label { get; set; }
}
