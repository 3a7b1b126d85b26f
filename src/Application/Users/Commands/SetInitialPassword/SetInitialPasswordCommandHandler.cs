/*
 * Redeems an invite token. It first checks the token and the password, then finds the invite by
 * its trimmed token with its user loaded, and rejects the invite if it is missing or not valid at
 * the current time. If the invite is valid, it hashes the trimmed password onto the user,
 * activates the user and marks the invite used. One SaveChangesAsync call writes all three changes
 * together.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Users.Commands.SetInitialPassword;

public class SetInitialPasswordCommandHandler : IRequestHandler<SetInitialPasswordCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly IPasswordHasher _passwordHasher;

    public SetInitialPasswordCommandHandler(IApplicationDbContext context, IPasswordHasher passwordHasher)
    {
        _context = context;
        _passwordHasher = passwordHasher;
    }

    public async Task<Result> Handle(SetInitialPasswordCommand request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.Token))
            return Result.Invalid(new ValidationError("Token is required."));

        // Repeats the validator's checks so the handler rejects bad input even when called without
        // validation; the length is that of the trimmed password that is hashed.
        if (string.IsNullOrWhiteSpace(request.NewPassword) || request.NewPassword.Trim().Length < 6)
            return Result.Invalid(new ValidationError("Password must be at least 6 characters."));

        // The same timestamp is used for the validity check and for UsedAt, so the two agree.
        var now = DateTime.UtcNow;
        // Query filters are bypassed so an invite the filters would hide can still be matched. The
        // user is included because the password and status are set on it.
        var invite = await _context.UserInvites
            .IgnoreQueryFilters()
            .Include(i => i.User)
            .FirstOrDefaultAsync(i => i.Token == request.Token.Trim(), cancellationToken);

        if (invite == null)
            return Result.NotFound();

        if (!invite.IsValid(now))
            return Result.Invalid(new ValidationError("This link has expired or has already been used."));

        invite.User.HashedPassword = _passwordHasher.Hash(request.NewPassword.Trim());
        invite.User.Status = UserStatus.Active;
        invite.UsedAt = now;

        await _context.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
