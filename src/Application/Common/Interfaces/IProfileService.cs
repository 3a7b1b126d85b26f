using Ardalis.Result;

namespace MeldaLix.Application.Common.Interfaces;

public record ProfilePermissionDto(
    Guid ModuleId,
    string ModuleName,
    bool CanView,
    bool CanCreate,
    bool CanUpdate,
    bool CanDelete,
    string VisibilityLevel);

/// <summary>
/// Id is nullable, so a role can be carried without an identifier.
/// </summary>
public record ProfileRoleDto(
    Guid? Id,
    string Name,
    string? Description);
