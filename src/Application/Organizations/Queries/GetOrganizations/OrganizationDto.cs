/*
 * An organization's id, name and active flag for the organization list.
 */
namespace MeldaLix.Application.Organizations.Queries.GetOrganizations;

public record OrganizationDto(Guid Id, string Name, bool IsActive);
