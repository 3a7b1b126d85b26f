/*
 * Removes one IcdCode by id: it looks the entity up, throws NotFoundException when nothing
 * matches, and otherwise removes it and saves.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.IcdCodes.Commands.DeleteIcdCode;

public class DeleteIcdCodeCommandHandler : IRequestHandler<DeleteIcdCodeCommand>
{
    private readonly IApplicationDbContext _context;

    public DeleteIcdCodeCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task Handle(DeleteIcdCodeCommand request, CancellationToken cancellationToken)
    {
        // FindAsync checks entities the context already tracks before it queries the database. The
        // key is passed as a one-element array.
        var entity = await _context.IcdCodes.FindAsync([request.Id], cancellationToken);

        if (entity == null)
        {
            throw new NotFoundException(nameof(IcdCode), request.Id);
        }

        _context.IcdCodes.Remove(entity);
        await _context.SaveChangesAsync(cancellationToken);
    }
}
