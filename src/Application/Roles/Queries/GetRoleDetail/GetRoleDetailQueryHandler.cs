/*
 * Loads one role, its permission rows and each row's module in a single read-only query, then maps
 * them to a detail DTO that includes module names. An unknown id gives NotFound.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Roles.Queries.GetRoleDetail;

public class GetRoleDetailQueryHandler : IRequestHandler<GetRoleDetailQuery, Result<RoleDetailDto>>
{
    private readonly IApplicationDbContext _context;

    public GetRoleDetailQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<RoleDetailDto>> Handle(GetRoleDetailQuery request, CancellationToken cancellationToken)
    {
        // Include and ThenInclude load the modules in the same query, so rp.Module is populated
        // for the Name lookup when mapping. The entities are not tracked by the context.
        var role = await _context.Roles
            .AsNoTracking()
            .Include(r => r.RolePermissions)
                .ThenInclude(rp => rp.Module)
            .FirstOrDefaultAsync(r => r.Id == request.Id, cancellationToken);

        if (role == null)
        {
            return Result.NotFound();
        }

        // Permissions keep the order they were loaded in; no sorting is applied.
        var permissions = role.RolePermissions.Select(rp => new RolePermissionDto(
            rp.ModuleId,
            rp.Module.Name,
            rp.CanView,
            rp.CanCreate,
            rp.CanUpdate,
            rp.CanDelete,
            rp.VisibilityLevel
        )).ToList();

        return Result.Success(new RoleDetailDto(role.Id, role.Name, role.Description, permissions));
    }
}
