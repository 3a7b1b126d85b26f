/*
 * Returns one NDC code as an NdcCodeDto. It reads the entity by id without change tracking, throws
 * NotFoundException when no row matches, and copies the fields into the DTO.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.NdcCodes.Queries.GetNdcCodes; // for NdcCodeDto
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.NdcCodes.Queries.GetNdcCodeById;

public class GetNdcCodeByIdQueryHandler : IRequestHandler<GetNdcCodeByIdQuery, NdcCodeDto>
{
    private readonly IApplicationDbContext _context;

    public GetNdcCodeByIdQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    
    public async Task<NdcCodeDto> Handle(GetNdcCodeByIdQuery request, CancellationToken cancellationToken)
    {
        // This path only reads, so AsNoTracking applies. Unlike FindAsync in the command handlers,
        // FirstOrDefaultAsync always sends a query to the database.
        var ndc = await _context.NdcCodes
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == request.Id, cancellationToken);

        if (ndc is null)
            throw new NotFoundException(nameof(NdcCode), request.Id);

        // The arguments are positional, so their order must match the NdcCodeDto constructor
        // declared in the GetNdcCodes namespace.
        return new NdcCodeDto(
            ndc.Id,
            ndc.NdcCodeValue,
            ndc.Description,
            ndc.PackageSize,
            ndc.UnitOfMeasure,
            ndc.EffectiveStartDate,
            ndc.EffectiveEndDate,
            ndc.IsActive);
    }
}
