/*
 * Loads one add-on code read-only and maps it to AddOnCodeDto, adding audit timestamps and a
 * display name for its creator. The entity query runs first, and a missing row throws
 * NotFoundException. Only after that is the name resolver built for that single creator id and
 * applied in the object initializer.
 */
using MeldaLix.Application.AddOnCodes.Queries.GetAddOnCodes;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Helpers;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.AddOnCodes.Queries.GetAddOnCodeById;

public class GetAddOnCodeByIdQueryHandler : IRequestHandler<GetAddOnCodeByIdQuery, AddOnCodeDto>
{
    private readonly IApplicationDbContext _context;

    public GetAddOnCodeByIdQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<AddOnCodeDto> Handle(GetAddOnCodeByIdQuery request, CancellationToken cancellationToken)
    {
        // AsNoTracking keeps the loaded entity out of the change tracker, because it is only read
        // and mapped and never saved.
        var entity = await _context.AddOnCodes
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == request.Id, cancellationToken);

        if (entity == null)
        {
            throw new NotFoundException("AddOnCode", request.Id);
        }

        var createdByNameResolver = await CreatedByNameResolver.BuildAsync(_context, new[] { entity.CreatedBy }, cancellationToken);

        return new AddOnCodeDto(
            entity.Id,
            entity.Code,
            entity.ShortDescription,
            entity.LongDescription,
            entity.CodeType,
            entity.EffectiveStartDate,
            entity.EffectiveEndDate,
            entity.IsActive
        )
        {
            CreatedAt = entity.CreatedAt,
            UpdatedAt = entity.UpdatedAt,
            CreatedByName = createdByNameResolver(entity.CreatedBy)
        };
    }
}
