/*
 * Overwrites every editable field of an existing ZIP geography mapping with the request's values
 * and saves it. It throws NotFoundException when the key matches no row.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;

namespace MeldaLix.Application.GeographyResolution.Commands.UpdateZipGeoMapping;

public class UpdateZipGeoMappingCommandHandler : IRequestHandler<UpdateZipGeoMappingCommand>
{
    private readonly IApplicationDbContext _context;

    public UpdateZipGeoMappingCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task Handle(UpdateZipGeoMappingCommand request, CancellationToken cancellationToken)
    {
        // FindAsync returns a tracked entity, so SaveChangesAsync detects the property assignments
        // below and writes them without an explicit Update call.
        var mapping = await _context.ZipGeoMappings
            .FindAsync(new object[] { request.Id }, cancellationToken);

        if (mapping is null)
        {
            throw new NotFoundException(nameof(ZipGeoMapping), request.Id);
        }

        mapping.MappingName = request.MappingName.Trim();
        mapping.FsCategory = request.FsCategory;
        mapping.State = request.State.Trim();
        mapping.Zip = request.Zip.Trim();
        mapping.MappingType = request.MappingType;
        mapping.Source = request.Source;
        // Blank or whitespace-only geo values are stored as null rather than as empty text, so '
        // ' becomes null and ' X1 ' becomes 'X1'.
        mapping.GeoCode = string.IsNullOrWhiteSpace(request.GeoCode) ? null : request.GeoCode.Trim();
        mapping.GeoName = string.IsNullOrWhiteSpace(request.GeoName) ? null : request.GeoName.Trim();
        mapping.Year = request.Year;
        mapping.Quarter = request.Quarter;
        mapping.Active = request.Active;

        await _context.SaveChangesAsync(cancellationToken);
    }
}
