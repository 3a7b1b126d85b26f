/*
 * Lists an organization's users sorted by user name, optionally filtered by a search term, and
 * projects each into a DTO with its role name and two-factor flags. The query is built up step by
 * step and runs once, at ToListAsync. It always returns success, with an empty list when nothing
 * matches.
 */
using MediatR;
using Ardalis.Result;
using Microsoft.EntityFrameworkCore;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Application.SecurityAccess.Queries.GetSecurityUsers;

public class GetSecurityUsersQueryHandler : IRequestHandler<GetSecurityUsersQuery, Result<List<SecurityUserDto>>>
{
    private readonly IApplicationDbContext _context;

    public GetSecurityUsersQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<List<SecurityUserDto>>> Handle(
        GetSecurityUsersQuery request,
        CancellationToken cancellationToken)
    {
        var query = _context.Users
            .AsNoTracking()
            .Include(u => u.RoleEntity)
            .Where(u => u.OrganizationId == request.OrganizationId);

        // A null, empty or whitespace-only search skips filtering, so every user in the
        // organization is returned.
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var term = request.Search.Trim();
            // A trimmed term such as "ann" matches when it appears anywhere in the name or email;
            // case sensitivity follows the database collation.
            query = query.Where(u => u.UserName.Contains(term) || u.Email.Contains(term));
        }

        var users = await query
            .OrderBy(u => u.UserName)
            .Select(u => new SecurityUserDto(
                u.Id,
                u.UserName,
                u.Email,
                u.RoleEntity != null ? u.RoleEntity.Name : null,
                u.IsTwoFactorEnabled,
                u.IsAdmin2FaConfigured))
            .ToListAsync(cancellationToken);

        return Result.Success(users);
    }
}
