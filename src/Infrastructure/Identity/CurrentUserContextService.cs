/*
 * Looks up the signed-in user named by IUser.Id and returns their id, names, organization and
 * role, or null when the id isn't a GUID or no row matches. GetParentAsync reuses that lookup and
 * keeps only the organization id.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Constants;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Identity;

/// <summary>
/// The signed-in user (IUser) as the database holds them; the parent is the user's organization.
/// </summary>
public class CurrentUserContextService : ICurrentUserContextService
{
    private readonly IApplicationDbContext _context;
    private readonly IUser _user;

    public CurrentUserContextService(IApplicationDbContext context, IUser user)
    {
        _context = context;
        _user = user;
    }

    public async Task<CurrentUserContextDto?> GetCurrentUserAsync(CancellationToken cancellationToken = default)
    {
        if (!Guid.TryParse(_user.Id, out var userId))
            return null;

        // The role name comes from the linked role entity when there is one, else from the user's
        // Role text. The SuperAdmin flag is then set by comparing that name with Roles.SuperAdmin.
        var user = await _context.Users
            .AsNoTracking()
            .Where(u => u.Id == userId)
            .Select(u => new
            {
                u.Id,
                u.UserName,
                u.Email,
                u.OrganizationId,
                Role = u.RoleEntity != null ? u.RoleEntity.Name : u.Role
            })
            .FirstOrDefaultAsync(cancellationToken);

        return user == null
            ? null
            : new CurrentUserContextDto(user.Id, user.UserName, user.Email, user.OrganizationId, user.Role, user.Role == Roles.SuperAdmin);
    }

    public async Task<Guid?> GetParentAsync(CancellationToken cancellationToken = default)
    {
        return (await GetCurrentUserAsync(cancellationToken))?.OrganizationId;
    }
}
