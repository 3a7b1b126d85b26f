/*
 * One module's view, create, update and delete flags for a role, with its visibility level text.
 */
namespace MeldaLix.Application.Permissions.Queries.GetPermissionsByRoleId;

public record PermissionDto(
    Guid ModuleId,
    string ModuleName,
    bool CanView,
    bool CanCreate,
    bool CanUpdate,
    bool CanDelete,
    string VisibilityLevel);
