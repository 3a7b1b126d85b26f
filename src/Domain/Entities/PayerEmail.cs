/*
 * One optionally labelled email address of a payer.
 */
using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class PayerEmail : BaseAuditableEntity
{
    public Guid PayerId { get; set; }
    public string EmailAddress { get; set; } = string.Empty;
    public string? Label { get; set; }
}
