/*
 * Answers identity questions from the users table: a user's name, role membership and policy
 * authorization; it also creates and deletes users. Each method that takes a user id as text first
 * parses it as a GUID and treats a failed parse as no user. AuthorizeAsync builds a principal from
 * the stored role and passes it to ASP.NET Core's authorization service, so policies are judged on
 * database state, not on claims the caller presented.
 */
using System.Security.Claims;
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Identity;

/// <summary>
/// Users, roles and policies as the database holds them.
/// </summary>
public class IdentityService : IIdentityService
{
    private readonly IApplicationDbContext _context;
    private readonly IPasswordHasher _passwordHasher;
    private readonly IAuthorizationService _authorizationService;

    public IdentityService(IApplicationDbContext context, IPasswordHasher passwordHasher, IAuthorizationService authorizationService)
    {
        _context = context;
        _passwordHasher = passwordHasher;
        _authorizationService = authorizationService;
    }

    public async Task<string?> GetUserNameAsync(string userId)
    {
        if (!Guid.TryParse(userId, out var id))
            return null;
        return await _context.Users.Where(u => u.Id == id).Select(u => u.UserName).FirstOrDefaultAsync();
    }

    public async Task<bool> IsInRoleAsync(string userId, string role)
    {
        // An unparsable id or a user without a role yields null, which matches no non-null role
        // name, so the answer is false.
        return await GetRoleNameAsync(userId) == role;
    }

    public async Task<bool> AuthorizeAsync(string userId, string policyName)
    {
        // An unknown or unparsable id fails before any policy is evaluated.
        if (!Guid.TryParse(userId, out var id) || !await _context.Users.AnyAsync(u => u.Id == id))
            return false;

        // The principal carries only the id and, if set, the role, so a policy that reads other
        // claims such as email or organization won't find them here.
        var claims = new List<Claim> { new(ClaimTypes.NameIdentifier, userId) };
        var role = await GetRoleNameAsync(userId);
        if (!string.IsNullOrEmpty(role))
            claims.Add(new Claim(ClaimTypes.Role, role));

        // Giving an authentication type marks the identity as authenticated, which policies
        // requiring an authenticated user check.
        var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, "Database"));
        return (await _authorizationService.AuthorizeAsync(principal, policyName)).Succeeded;
    }

    public async Task<(Result Result, string UserId)> CreateUserAsync(string userName, string password)
    {
        // Uniqueness is checked on Email because userName is stored as both UserName and Email. On
        // conflict the returned id is empty.
        if (await _context.Users.AnyAsync(u => u.Email == userName))
            return (Result.Conflict("Email already registered."), string.Empty);

        var user = new User
        {
            Id = Guid.NewGuid(),
            UserName = userName,
            Email = userName,
            HashedPassword = _passwordHasher.Hash(password),
            Status = UserStatus.Active
        };
        _context.Users.Add(user);
        await _context.SaveChangesAsync(CancellationToken.None);
        return (Result.Success(), user.Id.ToString());
    }

    public async Task<Result> DeleteUserAsync(string userId)
    {
        var user = Guid.TryParse(userId, out var id) ? await _context.Users.FirstOrDefaultAsync(u => u.Id == id) : null;
        if (user == null)
            return Result.NotFound();

        _context.Users.Remove(user);
        await _context.SaveChangesAsync(CancellationToken.None);
        return Result.Success();
    }

    private async Task<string?> GetRoleNameAsync(string userId)
    {
        if (!Guid.TryParse(userId, out var id))
            return null;
        // The role entity's name wins over the Role text, the same rule CurrentUserContextService
        // uses.
        return await _context.Users
            .Where(u => u.Id == id)
            .Select(u => u.RoleEntity != null ? u.RoleEntity.Name : u.Role)
            .FirstOrDefaultAsync();
    }
}
