/*
 * Updates a user's name, e-mail, organization, role, status, optional password and module access.
 * It loads the user with its module links and rejects an e-mail held by another user. It also
 * checks that any given organization and role exist, and it does all of these checks before
 * changing anything, so each failure returns with the user untouched. One SaveChangesAsync call
 * writes every change, including the replaced module links.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Ardalis.GuardClauses;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Users.Commands.UpdateUser;

public class UpdateUserCommandHandler : IRequestHandler<UpdateUserCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly IPasswordHasher _passwordHasher;

    public UpdateUserCommandHandler(IApplicationDbContext context, IPasswordHasher passwordHasher)
    {
        _context = context;
        _passwordHasher = passwordHasher;
    }

    public async Task<Result> Handle(UpdateUserCommand request, CancellationToken cancellationToken)
    {
        // Guard null or empty string arguments
        Guard.Against.NullOrWhiteSpace(request.UserName, nameof(request.UserName));
        // Guard throws an ArgumentException rather than returning an invalid Result, so a blank
        // name or e-mail surfaces as an exception.
        Guard.Against.NullOrWhiteSpace(request.Email, nameof(request.Email));
        var user = await _context.Users
            .Include(u => u.UserModules)
            .FirstOrDefaultAsync(u => u.Id == request.Id, cancellationToken);
        if (user == null)
            return Result.NotFound();

        // The e-mail is compared trimmed because it is stored trimmed below; the current user is
        // excluded so keeping the same address is not a conflict. Every organization's users are
        // searched, as the e-mail signs in.
        var emailTaken = await _context.Users
            .IgnoreQueryFilters()
            .FirstOrDefaultAsync(u => u.Email == request.Email.Trim() && u.Id != request.Id, cancellationToken);
        if (emailTaken != null)
            return Result.Conflict("Email already in use.");

        // A missing organization or role returns the same NotFound as a missing user, so callers
        // cannot tell which ID failed.
        if (request.OrganizationId.HasValue && await _context.Organizations.FindAsync(new object[]
            {
                request.OrganizationId.Value
            }, cancellationToken) == null)
        {
            return Result.NotFound();
        }

        // An omitted organization keeps the current one, whereas an omitted RoleId below clears
        // both RoleId and the Role name.
        var effectiveOrganizationId = request.OrganizationId ?? user.OrganizationId;

        string? roleName = null;

        if (request.RoleId is not null)
        {
            var role = await _context.Roles.FindAsync(new object[] { request.RoleId.Value }, cancellationToken);
            if (role == null)
            {
                return Result.NotFound();
            }

            roleName = role.Name;
        }

        user.UserName = request.UserName.Trim();
        user.Email = request.Email.Trim();
        user.OrganizationId = effectiveOrganizationId;
        user.RoleId = request.RoleId;
        user.Role = roleName;
        user.Status = request.Status;
        user.UpdatedAt = DateTime.UtcNow;

        if (!string.IsNullOrWhiteSpace(request.NewPassword))
        {
            // The password is hashed as given, without trimming.
            user.HashedPassword = _passwordHasher.Hash(request.NewPassword);
        }

        // The existing links were loaded by the Include above, so clearing them drops any access
        // the request does not list. A null ModuleIds leaves the user with no modules.
        user.UserModules.Clear();
        var moduleIds = request.ModuleIds ?? new List<Guid>();
        if (moduleIds.Any())
        {
            // Unknown IDs are dropped and duplicates collapse: for a request of [A, A, X] where
            // only A exists, the user gets one UserModule, for A.
            var existingModuleIds = await _context.Modules
                .Where(m => moduleIds.Contains(m.Id))
                .Select(m => m.Id)
                .ToListAsync(cancellationToken);
            foreach (var moduleId in existingModuleIds)
                user.UserModules.Add(new UserModule { UserId = user.Id, ModuleId = moduleId });
        }

        await _context.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
