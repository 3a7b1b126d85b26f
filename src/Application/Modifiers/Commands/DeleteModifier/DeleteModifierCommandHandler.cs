/*
 * Deletes the Modifier whose key equals the command's Id, throws NotFoundException when none
 * exists, and then saves the removal.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Exceptions;
using MediatR;

namespace MeldaLix.Application.Modifiers.Commands.DeleteModifier;

public class DeleteModifierCommandHandler : IRequestHandler<DeleteModifierCommand>
{
    private readonly IApplicationDbContext _context;

    public DeleteModifierCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task Handle(DeleteModifierCommand request, CancellationToken cancellationToken)
    {
        // FindAsync looks up by primary key and can return an entity the context already tracks
        // without querying the database.
        var entity = await _context.Modifiers.FindAsync(new object[] { request.Id }, cancellationToken);

        if (entity is null)
            throw new NotFoundException(nameof(MeldaLix.Domain.Entities.Modifier), request.Id);

        _context.Modifiers.Remove(entity);
        await _context.SaveChangesAsync(cancellationToken);
    }
}
