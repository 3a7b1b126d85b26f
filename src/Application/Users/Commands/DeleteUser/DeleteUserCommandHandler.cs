/*
 * Looks up a user by ID with its tokens and module links loaded. It returns NotFound if there is
 * no such user; otherwise it removes the user and saves immediately.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Users.Commands.DeleteUser;

/// <summary>
/// Hard deletes the user record.
/// </summary>
public class DeleteUserCommandHandler : IRequestHandler<DeleteUserCommand, Result>
{
    private readonly IApplicationDbContext _context;

    public DeleteUserCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result> Handle(DeleteUserCommand request, CancellationToken cancellationToken)
    {
        // Tokens and UserModules are loaded so they are tracked alongside the user when Remove and
        // SaveChangesAsync run.
        var user = await _context.Users
            .Include(u => u.Tokens)
            .Include(u => u.UserModules)
            .FirstOrDefaultAsync(u => u.Id == request.Id, cancellationToken);
        if (user == null)
            return Result.NotFound();

        _context.Users.Remove(user);
        await _context.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
