/*
 * Turns a create command into a ZipGeoMapping entity, adds it to the context's ZipGeoMappings set
 * and saves it, then returns the new row's Id. Text fields are trimmed on the way in.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

using MediatR;

namespace MeldaLix.Application.GeographyResolution.Commands.CreateZipGeoMapping;

/// <summary>
/// Handles <see cref="CreateZipGeoMappingCommand"/> by persisting a new
/// <see cref="ZipGeoMapping"/> row via EF Core.
/// </summary>
public class CreateZipGeoMappingCommandHandler : IRequestHandler<CreateZipGeoMappingCommand, Guid>
{
    private readonly IApplicationDbContext _context;

    public CreateZipGeoMappingCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Guid> Handle(
        CreateZipGeoMappingCommand request,
        CancellationToken cancellationToken)
    {
        // MappingName, State and Zip are trimmed without a null check, so they need non-null
        // input, which the validator's NotEmpty rules demand. A blank GeoCode or GeoName such as "
        // " is stored as null, while " 12 " becomes "12".
        var entity = new ZipGeoMapping
        {
            Id = Guid.NewGuid(),
            MappingName = request.MappingName.Trim(),
            FsCategory = request.FsCategory,
            State = request.State.Trim(),
            Zip = request.Zip.Trim(),
            MappingType = request.MappingType,
            Source = request.Source,
            GeoCode = string.IsNullOrWhiteSpace(request.GeoCode) ? null : request.GeoCode.Trim(),
            GeoName = string.IsNullOrWhiteSpace(request.GeoName) ? null : request.GeoName.Trim(),
            Year = request.Year,
            Quarter = request.Quarter,
            Active = request.Active
        };

        _context.ZipGeoMappings.Add(entity);
        await _context.SaveChangesAsync(cancellationToken);

        return entity.Id;
    }
}
