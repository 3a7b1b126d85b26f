/*
 * Deletes one add-on code by key: the handler looks the row up, throws NotFoundException when it
 * is absent, then removes it and saves.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Exceptions;
using MediatR;

namespace MeldaLix.Application.AddOnCodes.Commands.DeleteAddOnCode;

public class DeleteAddOnCodeCommandHandler : IRequestHandler<DeleteAddOnCodeCommand>
{
    private readonly IApplicationDbContext _context;

    public DeleteAddOnCodeCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task Handle(DeleteAddOnCodeCommand request, CancellationToken cancellationToken)
    {
        var entity = await _context.AddOnCodes
            .FindAsync(new object[] { request.Id }, cancellationToken);

        if (entity == null)
        {
            throw new NotFoundException("AddOnCode", request.Id);
        }

        // Remove only marks the entity as deleted; nothing reaches the database until
        // SaveChangesAsync runs on the next line.
        _context.AddOnCodes.Remove(entity);
        await _context.SaveChangesAsync(cancellationToken);
    }
}
