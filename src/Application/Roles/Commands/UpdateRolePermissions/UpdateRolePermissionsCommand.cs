/*
 * Defines the MediatR request that carries a role's per-module permission flags, answered by an
 * untyped Ardalis Result.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.Roles.Commands.UpdateRolePermissions;

/// <summary>
/// One module's flags per item; VisibilityLevel is a plain string with no checks in this record.
/// </summary>
public record PermissionItemDto(
    Guid ModuleId,
    bool CanView,
    bool CanCreate,
    bool CanUpdate,
    bool CanDelete,
    string VisibilityLevel);

public record UpdateRolePermissionsCommand(
    Guid RoleId,
    List<PermissionItemDto> Permissions) : IRequest<Result>;
