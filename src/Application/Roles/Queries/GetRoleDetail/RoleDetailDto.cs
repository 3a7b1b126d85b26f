/*
 * Describes a role as GetRoleDetailQuery returns it, with its permissions listed per module.
 */
namespace MeldaLix.Application.Roles.Queries.GetRoleDetail;

public record RoleDetailDto(
    Guid                    Id,
    string                  Name,
    string?                 Description,
    List<RolePermissionDto> Permissions);
