/*
 * Loads a Modifier by key, throws NotFoundException if it is absent, overwrites its code,
 * description, type and active flag, and saves.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Exceptions;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Modifiers.Commands.UpdateModifier;

public class UpdateModifierCommandHandler : IRequestHandler<UpdateModifierCommand>
{
    private readonly IApplicationDbContext _context;

    public UpdateModifierCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task Handle(UpdateModifierCommand request, CancellationToken cancellationToken)
    {
        var entity = await _context.Modifiers.FindAsync(new object[] { request.Id }, cancellationToken);

        if (entity is null)
            throw new NotFoundException(nameof(MeldaLix.Domain.Entities.Modifier), request.Id);

        // Code and description are trimmed as on create, so stored values carry no surrounding
        // whitespace.
        entity.ModifierCode = request.ModifierCode.Trim();
        entity.Description = request.Description.Trim();
        entity.ModifierType = request.ModifierType;
        entity.IsActive = request.IsActive;

        // No Update call is needed because the entity from FindAsync is tracked, so its changed
        // properties are detected on save.
        await _context.SaveChangesAsync(cancellationToken);
    }
}
