/*
 * Reads one ZIP geography mapping by key and returns it as the DTO shared with the list query. It
 * throws NotFoundException when no row has that Id.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappings;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingById;

public class GetZipGeoMappingByIdQueryHandler : IRequestHandler<GetZipGeoMappingByIdQuery, GetZipGeoMappings.ZipGeoMappingDto>
{
    private readonly IApplicationDbContext _context;

    public GetZipGeoMappingByIdQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<GetZipGeoMappings.ZipGeoMappingDto> Handle(GetZipGeoMappingByIdQuery request, CancellationToken cancellationToken)
    {
        // The entity is only copied into a DTO, so AsNoTracking keeps the context from tracking it
        // on this read-only path.
        var mapping = await _context.ZipGeoMappings
            .AsNoTracking()
            .FirstOrDefaultAsync(z => z.Id == request.Id, cancellationToken);

        if (mapping is null)
        {
            throw new NotFoundException(nameof(ZipGeoMapping), request.Id);
        }

        // The arguments bind by position, so they must stay in the constructor's parameter order;
        // swapping two fields of the same type would still compile but put values in the wrong
        // fields.
        return new GetZipGeoMappings.ZipGeoMappingDto(
            mapping.Id,
            mapping.MappingName,
            mapping.FsCategory,
            mapping.State,
            mapping.Zip,
            mapping.MappingType,
            mapping.Source,
            mapping.GeoCode,
            mapping.GeoName,
            mapping.Year,
            mapping.Quarter,
            mapping.Active);
    }
}
