/*
 * Creates a user account. The handler checks that the e-mail is unused and that any referenced
 * organization and role exist, then builds the user with a password hash and module links. When no
 * password is given it also records an invite token. Failed checks return Conflict or NotFound
 * before anything is written, while blank names or e-mails throw from the guards. Everything is
 * saved in one SaveChangesAsync call, after which the inviter's name is looked up and a
 * UserAddedEvent carrying the token and expiry is published.
 */
using Ardalis.Result;
using Ardalis.GuardClauses;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Events;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Users.Commands.CreateUser;

public class CreateUserCommandHandler : IRequestHandler<CreateUserCommand, Result<Guid>>
{
    private readonly IApplicationDbContext _context;
    private readonly IPasswordHasher _passwordHasher;
    private readonly IMediator _mediator;
    private readonly IInviteLinkGenerator _inviteLinkGenerator;
    /// <summary>
    /// The current caller; its Id is recorded as CreatedBy on the new user.
    /// </summary>
    private readonly IUser _user;

    public CreateUserCommandHandler(
        IApplicationDbContext context,
        IPasswordHasher passwordHasher,
        IMediator mediator,
        IInviteLinkGenerator inviteLinkGenerator,
        IUser user)
    {
        _context = context;
        _passwordHasher = passwordHasher;
        _mediator = mediator;
        _inviteLinkGenerator = inviteLinkGenerator;
        _user = user;
    }

    public async Task<Result<Guid>> Handle(CreateUserCommand request, CancellationToken cancellationToken)
    {
        // These guards throw rather than return a Result, so blank values reach the caller as
        // exceptions.
        Guard.Against.NullOrWhiteSpace(request.UserName, nameof(request.UserName));
        Guard.Against.NullOrWhiteSpace(request.Email, nameof(request.Email));

        // Every organization's users are searched: the e-mail signs in, so it is unique overall.
        var emailExists = await _context.Users.IgnoreQueryFilters().AnyAsync(u => u.Email == request.Email.Trim(), cancellationToken);
        if (emailExists)
            return Result.Conflict("Email already registered.");

        // An organization ID with no matching row stops creation with NotFound; a null ID skips
        // the check and is stored as null.
        if (request.OrganizationId.HasValue)
        {
            var org = await _context.Organizations.FindAsync(new object[] { request.OrganizationId.Value }, cancellationToken);
            if (org == null)
                return Result.NotFound();
        }

        string? roleName = null;
        if (request.RoleId.HasValue)
        {
            var role = await _context.Roles.FindAsync(new object[] { request.RoleId.Value }, cancellationToken);
            if (role == null)
                return Result.NotFound();

            // The role name is copied onto the user and into the published event.
            roleName = role.Name;
        }

        // If the caller did not supply a password, the user must be invited and
        // set their own password via the invite link. Generate a random throwaway
        // hash so the account cannot match any real password — they can only
        // sign in once they complete the invite flow.
        var isInviteFlow = string.IsNullOrWhiteSpace(request.Password);
        var passwordHash = isInviteFlow
            ? _passwordHasher.Hash(Guid.NewGuid().ToString("N"))
            : _passwordHasher.Hash(request.Password!);

        var user = new User
        {
            Id = Guid.NewGuid(),
            UserName = request.UserName.Trim(),
            Email = request.Email.Trim(),
            HashedPassword = passwordHash,
            OrganizationId = request.OrganizationId,
            RoleId = request.RoleId,
            Role = roleName,
            Status = request.Status,
            CreatedAt = DateTime.UtcNow,
            CreatedBy = _user.Id
        };

        // Attach requested modules
        var moduleIds = request.ModuleIds ?? new List<Guid>();
        // Only IDs matching existing modules are linked: unknown IDs are dropped without error,
        // and duplicate IDs give a single link because the query returns each module once.
        if (moduleIds.Any())
        {
            var existing = await _context.Modules
                .Where(m => moduleIds.Contains(m.Id))
                .Select(m => m.Id)
                .ToListAsync(cancellationToken);

            foreach (var mid in existing)
            {
                user.UserModules.Add(new UserModule { UserId = user.Id, ModuleId = mid });
            }
        }

        // Adding the user and invite only tracks them; nothing is written until SaveChangesAsync,
        // so every early return above leaves the database untouched.
        _context.Users.Add(user);

        // Only invited users get an invite token. Direct-created users (with
        // password supplied) skip this — they already know their credentials
        // and don't need the "set your password" flow.
        string? inviteToken = null;
        DateTime? inviteExpiresAt = null;

        if (isInviteFlow)
        {
            inviteToken = Guid.NewGuid().ToString("N");
            // A non-positive configured validity falls back to 168 hours, so with a setting of 0
            // the invite expires seven days after creation.
            var validityHours = _inviteLinkGenerator.TokenValidityHours;
            if (validityHours <= 0)
                validityHours = 168;

            inviteExpiresAt = DateTime.UtcNow.AddHours(validityHours);

            _context.UserInvites.Add(new UserInvite
            {
                Id = Guid.NewGuid(),
                UserId = user.Id,
                Token = inviteToken,
                ExpiresAt = inviteExpiresAt.Value,
                CreatedAt = DateTime.UtcNow
            });
        }

        // One save writes the user, its module links and any invite together.
        await _context.SaveChangesAsync(cancellationToken);

        string? inviterName = null;
        // The inviter's name is looked up only for invites; an ID with no matching user leaves it
        // null.
        if (isInviteFlow && request.InviterUserId.HasValue)
        {
            inviterName = await _context.Users.AsNoTracking()
                .Where(u => u.Id == request.InviterUserId.Value)
                .Select(u => u.UserName)
                .FirstOrDefaultAsync(cancellationToken);
        }

        // The event is published only after the save succeeds; its token and expiry are null for
        // users created with a password.
        await _mediator.Publish(
            new UserAddedEvent(
                user.Id,
                user.UserName,
                user.Email,
                inviteToken,
                inviteExpiresAt,
                inviterName,
                roleName,
                null),
            cancellationToken);

        return Result.Success(user.Id);
    }
}
