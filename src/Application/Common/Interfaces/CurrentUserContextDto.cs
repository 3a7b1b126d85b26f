/*
 * The signed-in user's id, user name, e-mail, organization, role and super-admin flag.
 */
namespace MeldaLix.Application.Common.Interfaces;

public record CurrentUserContextDto(
    Guid UserId,
    string? UserName,
    string Email,
    Guid? OrganizationId,
    string? Role,
    bool IsSuperAdmin);
