/*
 * Loads one user with its module links for a detail view, returning NotFound when no user has the
 * requested id. When the user's CreatedBy value parses as a GUID, a second query looks up that
 * creator's display name, using the email when the creator's user name is blank. The result lists
 * the linked module ids and adds the audit timestamps and creator name.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Ardalis.Result;

namespace MeldaLix.Application.Users.Queries.GetUserDetail;

public class GetUserDetailQueryHandler : IRequestHandler<GetUserDetailQuery, Result<UserDetailDto>>
{
    private readonly IApplicationDbContext _context;

    public GetUserDetailQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<UserDetailDto>> Handle(GetUserDetailQuery request, CancellationToken cancellationToken)
    {
        // Read without change tracking; Include loads the module links so their ids can be listed
        // in the result.
        var user = await _context.Users
            .AsNoTracking()
            .Include(u => u.UserModules)
            .FirstOrDefaultAsync(u => u.Id == request.Id, cancellationToken);

        if (user is null)
            return Result.NotFound();

        string? createdByName = null;
        // A blank or non-GUID CreatedBy leaves the name null, and so does a GUID that matches no
        // user, since FirstOrDefaultAsync then returns null.
        if (!string.IsNullOrWhiteSpace(user.CreatedBy) && Guid.TryParse(user.CreatedBy, out var creatorId))
        {
            createdByName = await _context.Users
                .Where(u => u.Id == creatorId)
                .Select(u => string.IsNullOrWhiteSpace(u.UserName) ? u.Email : u.UserName)
                .FirstOrDefaultAsync(cancellationToken);
        }

        return Result.Success(new UserDetailDto(
            user.Id,
            user.UserName,
            user.Email,
            user.OrganizationId,
            user.RoleId,
            user.UserModules.Select(um => um.ModuleId).ToList(),
            user.Status,
            user.LastAccessAt)
        {
            CreatedAt = user.CreatedAt,
            UpdatedAt = user.UpdatedAt,
            CreatedByName = createdByName
        });
    }
}
