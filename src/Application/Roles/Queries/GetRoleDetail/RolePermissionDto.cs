/*
 * Holds one module's permission flags inside RoleDetailDto; unlike PermissionItemDto, it also
 * includes the module's name.
 */
namespace MeldaLix.Application.Roles.Queries.GetRoleDetail;

public record RolePermissionDto(
    Guid     ModuleId,
    string   ModuleName,
    bool     CanView,
    bool     CanCreate,
    bool     CanUpdate,
    bool     CanDelete,
    string   VisibilityLevel);
