/*
 * Reads one ICD code by Id without change tracking and maps it to IcdCodeDto. It throws
 * NotFoundException when no row matches.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.IcdCodes.Queries.GetIcdCodes;

namespace MeldaLix.Application.IcdCodes.Queries.GetIcdCodeById;

public class GetIcdCodeByIdQueryHandler : IRequestHandler<GetIcdCodeByIdQuery, IcdCodeDto>
{
    private readonly IApplicationDbContext _context;

    public GetIcdCodeByIdQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<IcdCodeDto> Handle(GetIcdCodeByIdQuery request, CancellationToken cancellationToken)
    {
        // AsNoTracking suits this read-only lookup because the entity is never attached to the
        // context. Later SaveChangesAsync calls on the same context therefore ignore it.
        var entity = await _context.IcdCodes
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == request.Id, cancellationToken);

        if (entity == null)
        {
            throw new NotFoundException(nameof(Domain.Entities.IcdCode), request.Id);
        }

        // The DTO is built positionally, in the same argument order as the list query's
        // projection. A change to IcdCodeDto's parameter order has to be mirrored in both places.
        return new IcdCodeDto(
            entity.Id,
            entity.Code,
            entity.Description,
            entity.Version,
            entity.EffectiveStartDate,
            entity.EffectiveEndDate,
            entity.IsBillable,
            entity.IsActive);
    }
}
