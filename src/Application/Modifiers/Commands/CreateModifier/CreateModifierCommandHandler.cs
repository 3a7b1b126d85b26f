/*
 * Builds a new Modifier from the command, gives it a fresh Guid, trims the code and description,
 * adds it to the Modifiers set, saves, and returns its id.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;

namespace MeldaLix.Application.Modifiers.Commands.CreateModifier;

public class CreateModifierCommandHandler : IRequestHandler<CreateModifierCommand, Guid>
{
    private readonly IApplicationDbContext _context;

    public CreateModifierCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Guid> Handle(CreateModifierCommand request, CancellationToken cancellationToken)
    {
        var entity = new Modifier
        {
            Id = Guid.NewGuid(),
            ModifierCode = request.ModifierCode.Trim(),
            Description = request.Description.Trim(),
            ModifierType = request.ModifierType,
            IsActive = request.IsActive
        };

        _context.Modifiers.Add(entity);
        await _context.SaveChangesAsync(cancellationToken);

        // The id is generated here rather than by the database, so the value returned is the one
        // assigned before saving.
        return entity.Id;
    }
}
