/*
 * Returns one financial modifier as a DTO by its Id, or throws NotFoundException when no row
 * matches. The handler reads the row without change tracking, then copies its fields into the DTO.
 * The audit timestamps are set after construction.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.FinancialModifiers.Queries.GetFinancialModifiers;
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Entities;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FinancialModifiers.Queries.GetFinancialModifierById;

public class GetFinancialModifierByIdQueryHandler
    : IRequestHandler<GetFinancialModifierByIdQuery, FinancialModifierDto>
{
    private readonly IApplicationDbContext _context;

    public GetFinancialModifierByIdQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<FinancialModifierDto> Handle(
        GetFinancialModifierByIdQuery request,
        CancellationToken cancellationToken)
    {
        // AsNoTracking fits here because the entity is only mapped to a DTO, never modified or
        // saved.
        var entity = await _context.FinancialModifiers
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == request.Id, cancellationToken);

        if (entity is null)
        {
            throw new NotFoundException(nameof(FinancialModifier), request.Id);
        }

        // The constructor takes the business fields, while CreatedAt and UpdatedAt are set through
        // the object initializer.
        return new FinancialModifierDto(
            entity.Id,
            entity.ModifierCode,
            entity.Factor,
            entity.Description,
            entity.EffectiveStartDate,
            entity.EffectiveEndDate,
            entity.IsActive)
        {
            CreatedAt = entity.CreatedAt,
            UpdatedAt = entity.UpdatedAt
        };
    }
}
