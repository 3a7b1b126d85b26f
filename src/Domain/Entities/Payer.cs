/*
 * A payer of one organization with entity type, an optional insurance subcategory and a status.
 * Its address, phone, email and plan collections start empty, so callers can add to them without a
 * null check.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

public class Payer : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public Organization? Organization { get; set; }

    public string PayerName { get; set; } = string.Empty;
    /// <summary>
    /// One nullable string, not a list; this type does not fix how several aliases are separated.
    /// </summary>
    public string? Aliases { get; set; }
    public PayerEntityType EntityType { get; set; }

    /// <summary>Kept only for Insurance payers.</summary>
    public PlanCategory? InsuranceSubCategory { get; set; }
    public PayerStatus Status { get; set; }

    public ICollection<PayerAddress> PayerAddresses { get; set; } = new List<PayerAddress>();
    public ICollection<PayerPhone> PayerPhones { get; set; } = new List<PayerPhone>();
    public ICollection<PayerEmail> PayerEmails { get; set; } = new List<PayerEmail>();
    public ICollection<Plan> Plans { get; set; } = new List<Plan>();
}
