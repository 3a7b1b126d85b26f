/*
 * Reads one code record by its id from the database context and returns it as a CptHcpcsCodeDto,
 * or throws NotFoundException when no record has that id.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.CptHcpcsCodes.Queries.GetCptHcpcsCodes;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.CptHcpcsCodes.Queries.GetCptHcpcsCodeById;

public class GetCptHcpcsCodeByIdQueryHandler : IRequestHandler<GetCptHcpcsCodeByIdQuery, CptHcpcsCodeDto>
{
    private readonly IApplicationDbContext _context;

    public GetCptHcpcsCodeByIdQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<CptHcpcsCodeDto> Handle(GetCptHcpcsCodeByIdQuery request, CancellationToken cancellationToken)
    {
        // AsNoTracking leaves the loaded entity unattached to the context, since this handler only
        // reads and copies it.
        var code = await _context.CptHcpcsCodes
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == request.Id, cancellationToken);

        if (code == null)
        {
            throw new NotFoundException(nameof(CptHcpcsCode), request.Id);
        }

        // Arguments are positional, so their order must match the parameters of CptHcpcsCodeDto.
        return new CptHcpcsCodeDto(
            code.Id,
            code.Code,
            code.ShortDescription,
            code.LongDescription,
            code.CodeType,
            code.IsAddOn,
            code.EffectiveStartDate,
            code.EffectiveEndDate,
            code.IsActive);
    }
}
