/*
 * Immutable record carrying an organization's settings, contact details and administrator contact
 * fields as one value.
 */
namespace MeldaLix.Application.Organizations.Queries.GetCurrentOrganization;

/// <summary>
/// The first eight parameters must always be passed, though most may be null; every later one
/// defaults to null and can be omitted. Equality compares all values.
/// </summary>
public record OrganizationProfileDto(
    Guid Id,
    string Name,
    bool IsActive,
    string? PrimaryAdministratorUserId,
    string? DefaultTimeZone,
    string? SystemDateFormat,
    string? SystemTimeFormat,
    string? LogoUrl,
    string? Industry = null,
    string? NumberOfEmployees = null,
    string? PhoneNumber = null,
    string? PrimaryAddress = null,
    string? City = null,
    string? State = null,
    string? ZipCode = null,
    string? Country = null,
    string? CompanyOverviewWebsite = null,
    string? AdminFirstName = null,
    string? AdminLastName = null,
    string? AdminJobTitle = null,
    string? AdminPhone = null,
    string? AdminEmail = null);
