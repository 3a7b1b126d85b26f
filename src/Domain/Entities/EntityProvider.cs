/*
 * Rendering provider data plus small mutators that overwrite fields directly.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// A rendering provider of an organization, linked to any number of its entities.
/// </summary>
public class EntityProvider : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public string ProviderName { get; set; } = string.Empty;
    public string Npi { get; set; } = string.Empty;
    public string? Ssn { get; set; }
    public ProviderCredential Credential { get; set; }
    public ProviderType ProviderType { get; set; }
    public Specialty? PrimarySpecialty { get; set; }
    public bool IsActive { get; set; }

    public ICollection<EntityProviderLink> EntityLinks { get; set; } = new List<EntityProviderLink>();

    /// <summary>
    /// Each setter stores its argument exactly as given, with no trimming, format check or null
    /// check.
    /// </summary>
    public void SetNpi(string npi) => Npi = npi;

    public void SetSsn(string? ssn) => Ssn = ssn;

    public void SetStatus(bool isActive) => IsActive = isActive;

    /// <summary>
    /// Trims only the name and stores type and specialty unchanged; NPI, SSN, credential and status
    /// are left alone, and a null providerName throws NullReferenceException at Trim.
    /// </summary>
    public void Update(string providerName, ProviderType providerType, Specialty? primarySpecialty)
    {
        ProviderName = providerName.Trim();
        ProviderType = providerType;
        PrimarySpecialty = primarySpecialty;
    }
}
