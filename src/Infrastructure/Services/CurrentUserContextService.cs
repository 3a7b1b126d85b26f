using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Services;

/// <summary>
/// Reads the caller named by <see cref="IUser"/> from the Users table; no known caller gives null.
/// </summary>
public class CurrentUserContextService : ICurrentUserContextService
{
    private readonly IUser _user;
    private readonly IApplicationDbContext _context;

    public CurrentUserContextService(IUser user, IApplicationDbContext context)
    {
        _user = user;
        _context = context;
    }

    public async Task<CurrentUserContextDto> GetCurrentUserAsync(CancellationToken cancellationToken = default)
    {
        if (!Guid.TryParse(_user.Id, out var userId))
            return null!;

        var organizationId = await _context.Users
            .Where(u => u.Id == userId)
            .Select(u => u.OrganizationId)
            .FirstOrDefaultAsync(cancellationToken);
        return new CurrentUserContextDto(userId, organizationId);
    }

    public async Task<Guid?> GetParentAsync(CancellationToken cancellationToken = default)
    {
        var user = await GetCurrentUserAsync(cancellationToken);
        return user?.OrganizationId;
    }
}
