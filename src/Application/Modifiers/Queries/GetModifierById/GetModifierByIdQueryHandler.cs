/*
 * Reads one Modifier by Id without change tracking, throws NotFoundException when no row matches,
 * and maps the row to the ModifierDto from the GetModifiers namespace.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Modifiers.Queries.GetModifiers;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Modifiers.Queries.GetModifierById;

public class GetModifierByIdQueryHandler : IRequestHandler<GetModifierByIdQuery, ModifierDto>
{
    private readonly IApplicationDbContext _context;

    public GetModifierByIdQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<ModifierDto> Handle(GetModifierByIdQuery request, CancellationToken cancellationToken)
    {
        // AsNoTracking fits this read-only path, because the loaded entity is not attached to the
        // context and nothing here saves it.
        var entity = await _context.Modifiers
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == request.Id, cancellationToken);

        if (entity is null)
            throw new NotFoundException(nameof(Modifier), request.Id);

        // The five core fields go through the constructor, while CreatedAt and UpdatedAt are
        // copied by the object initializer.
        return new ModifierDto(
            entity.Id,
            entity.ModifierCode,
            entity.Description,
            entity.ModifierType,
            entity.IsActive)
        {
            CreatedAt = entity.CreatedAt,
            UpdatedAt = entity.UpdatedAt
        };
    }
}
