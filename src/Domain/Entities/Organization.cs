/*
 * Stores an organization's profile as settable properties. Name and IsActive are the only required
 * values; display defaults, contact, address and administrator details are nullable strings with
 * no validation here.
 */
using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class Organization : BaseAuditableEntity
{
    public string Name { get; set; } = string.Empty;
    public bool IsActive { get; set; }

    /// <summary>
    /// Only an id; no User navigation property is declared.
    /// </summary>
    public Guid? PrimaryAdministratorUserId { get; set; }
    /// <summary>
    /// Time zone and date and time formats are free-text strings, so this type checks none of their
    /// values.
    /// </summary>
    public string? DefaultTimeZone { get; set; }
    public string? SystemDateFormat { get; set; }
    public string? SystemTimeFormat { get; set; }

    /// <summary>Storage key of the logo file.</summary>
    public string? LogoUrl { get; set; }

    public string? Industry { get; set; }
    public string? NumberOfEmployees { get; set; }
    public string? PhoneNumber { get; set; }
    public string? PrimaryAddress { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? ZipCode { get; set; }
    public string? Country { get; set; }
    public string? CompanyOverviewWebsite { get; set; }

    /// <summary>Administrator contact details kept on the organization, used when no administrator user is recorded.</summary>
    public string? AdminFirstName { get; set; }
    public string? AdminLastName { get; set; }
    public string? AdminJobTitle { get; set; }
    public string? AdminPhone { get; set; }
    public string? AdminEmail { get; set; }
}
