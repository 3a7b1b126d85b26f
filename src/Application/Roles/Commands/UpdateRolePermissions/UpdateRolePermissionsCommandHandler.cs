/*
 * Replaces a role's whole permission set with the entries in the request. The handler first checks
 * that the role exists, that every referenced module exists and that every visibility level is
 * allowed. Any failed check returns before anything is changed, so the stored permissions stay as
 * they were. It then removes the role's current permission rows, adds one new row per request
 * entry, and writes both with a single save.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Roles.Commands.UpdateRolePermissions;

public class UpdateRolePermissionsCommandHandler : IRequestHandler<UpdateRolePermissionsCommand, Result>
{
    /// <summary>
    /// Matching ignores case, so "team" passes, but the value is stored exactly as sent.
    /// </summary>
    static readonly HashSet<string> AllowedVisibilityLevels = new(StringComparer.OrdinalIgnoreCase)
    {
        "Team",
        "Individual",
        "Organization"
    };

    private readonly IApplicationDbContext _context;

    public UpdateRolePermissionsCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result> Handle(UpdateRolePermissionsCommand request, CancellationToken cancellationToken)
    {
        // FindAsync looks the role up by primary key.
        var role = await _context.Roles.FindAsync(new object[] { request.RoleId }, cancellationToken);
        if (role == null)
        {
            return Result.NotFound();
        }

        // Duplicates are collapsed only for this check: with modules A, A and B, the ids {A, B}
        // are queried once, and Except leaves any that were not found.
        var moduleIds = request.Permissions.Select(p => p.ModuleId).Distinct().ToList();
        var existingModuleIds = await _context.Modules.Where(m => moduleIds.Contains(m.Id)).Select(m => m.Id).ToListAsync(cancellationToken);
        var invalidIds = moduleIds.Except(existingModuleIds).ToList();

        if (invalidIds.Any())
        {
            return Result.Invalid(new List<ValidationError>
            {
                new ValidationError { Identifier = "ModuleId", ErrorMessage = $"Invalid module IDs: {string.Join(", ", invalidIds)}" }
            });
        }

        foreach (var permission in request.Permissions)
        {
            // A null level becomes an empty string, which is not in the set, so an entry without a
            // level is rejected.
            if (!AllowedVisibilityLevels.Contains(permission.VisibilityLevel ?? string.Empty))
            {
                return Result.Invalid(new List<ValidationError>
                {
                    new ValidationError { Identifier = "VisibilityLevel", ErrorMessage = "Invalid visibility level." }
                });
            }
        }

        // An empty Permissions list passes validation and just clears the role's permissions. The
        // removals and the additions below are written together by the one SaveChangesAsync call.
        var existingPermissions = await _context.RolePermissions.Where(rp => rp.RoleId == request.RoleId).ToListAsync(cancellationToken);
        _context.RolePermissions.RemoveRange(existingPermissions);

        // Every entry gets a new row with a fresh Guid, so a module listed twice produces two
        // rows.
        foreach (var permissionDto in request.Permissions)
        {
            var permission = new RolePermission
            {
                Id = Guid.NewGuid(),
                RoleId = request.RoleId,
                ModuleId = permissionDto.ModuleId,
                CanView = permissionDto.CanView,
                CanCreate = permissionDto.CanCreate,
                CanUpdate = permissionDto.CanUpdate,
                CanDelete = permissionDto.CanDelete,
                VisibilityLevel = permissionDto.VisibilityLevel ?? "Team"
            };
            _context.RolePermissions.Add(permission);
        }

        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }
}
