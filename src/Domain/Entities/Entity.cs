using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// A billing entity (practice, facility, ...) of an organization. Specialties apply to medical
/// practices, StateLicensedFacilityType to state licensed facilities, OtherTypeDescription to
/// the Other type.
/// </summary>
public class Entity : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public Organization? Organization { get; set; }

    public string LegalName { get; set; } = string.Empty;
    public string? Dba { get; set; }
    public string GroupNpi { get; set; } = string.Empty;
    public string TaxId { get; set; } = string.Empty;
    public EntityType Type { get; set; }
    public List<Specialty> Specialties { get; set; } = new();
    public string? StateLicensedFacilityType { get; set; }
    public string? OtherTypeDescription { get; set; }
    public EntityStatus Status { get; set; }

    public string? ContactName { get; set; }
    public string? ContactRole { get; set; }
    public string? ContactEmail { get; set; }
    public string? ContactPhone { get; set; }

    public ICollection<EntityProviderLink> ProviderLinks { get; set; } = new List<EntityProviderLink>();
    public ICollection<EntityLocationLink> LocationLinks { get; set; } = new List<EntityLocationLink>();
}
