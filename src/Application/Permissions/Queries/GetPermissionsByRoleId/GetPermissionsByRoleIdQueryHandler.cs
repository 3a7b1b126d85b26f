/*
 * Returns the module permissions of one role, or NotFound when no role has the requested id. When
 * the role has no stored permission rows, it builds view-only rows at the "Team" visibility level
 * for every module, saves them, and returns them. Otherwise it maps the stored rows, with their
 * module names, to DTOs. Only the default path writes to the database.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.Permissions.Queries.GetPermissionsByRoleId;

public class GetPermissionsByRoleIdQueryHandler(IApplicationDbContext context) : IRequestHandler<GetPermissionsByRoleIdQuery, Result<List<PermissionDto>>>
{
    /// <summary>
    /// Visibility level written into each generated default row.
    /// </summary>
    private const string DefaultVisibilityLevel = "Team";

    public async Task<Result<List<PermissionDto>>> Handle(GetPermissionsByRoleIdQuery request, CancellationToken cancellationToken)
    {
        // Check if role exists
        var role = await context.Roles.FindAsync([request.RoleId], cancellationToken);
        if (role == null)
        {
            return Result.NotFound();
        }

        // Get permissions for this role
        var permissions = await context.RolePermissions
            .AsNoTracking()
            .Where(rp => rp.RoleId == request.RoleId)
            .Include(rp => rp.Module)
            .ToListAsync(cancellationToken);

        // If no permissions found, create default permissions for all modules
        if (permissions.Count == 0)
        {
            // Ordering by Id fixes the order of the returned defaults, so modules with lower ids
            // come first.
            var modules = await context.Modules
                .AsNoTracking()
                .OrderBy(m => m.Id)
                .ToListAsync(cancellationToken);

            var defaultPermissions = modules.Select(m => new PermissionDto(
                m.Id,
                m.Name,
                true, // CanView: always true for new roles
                false, // CanCreate
                false, // CanUpdate
                false, // CanDelete
                DefaultVisibilityLevel)).ToList();

            // Save default permissions to database
            foreach (var permission in defaultPermissions)
            {
                // Each row gets a fresh Guid id and copies its DTO's values, so the returned list
                // matches what is stored.
                var rolePermission = new RolePermission
                {
                    Id = Guid.NewGuid(),
                    RoleId = request.RoleId,
                    ModuleId = permission.ModuleId,
                    CanView = permission.CanView,
                    CanCreate = permission.CanCreate,
                    CanUpdate = permission.CanUpdate,
                    CanDelete = permission.CanDelete,
                    VisibilityLevel = permission.VisibilityLevel
                };
                context.RolePermissions.Add(rolePermission);
            }

            // A single save writes all new rows. With no modules, nothing is added and an empty
            // list is returned.
            await context.SaveChangesAsync(cancellationToken);

            return Result.Success(defaultPermissions);
        }

        // Map to DTOs
        var rolePermissions = permissions.Select(rp => new PermissionDto(
            rp.ModuleId,
            rp.Module.Name,
            rp.CanView,
            rp.CanCreate,
            rp.CanUpdate,
            rp.CanDelete,
            rp.VisibilityLevel)).ToList();

        // Module names come from the Include above. The stored rows keep query order, which is not
        // sorted here.
        return Result.Success(rolePermissions);
    }
}
