/*
 * Describes a new ZIP-to-geography mapping as a MediatR request, whose handler returns a Guid.
 */
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.GeographyResolution.Commands.CreateZipGeoMapping;

/// <summary>
/// When omitted, Quarter defaults to null and Active to true.
/// </summary>
public record CreateZipGeoMappingCommand(
    string MappingName,
    ZipGeoFsCategory FsCategory,
    string State,
    string Zip,
    GeographyMappingType MappingType,
    GeographyMappingSource Source,
    string GeoCode,
    string GeoName,
    int Year,
    int? Quarter = null,
    bool Active = true
) : IRequest<Guid>;
