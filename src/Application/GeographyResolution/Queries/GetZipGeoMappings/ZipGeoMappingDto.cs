using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappings;

/// <summary>
/// Represents a ZIP / geography mapping.
/// </summary>
/// <param name="Id">The unique identifier of the ZIP / geography mapping.</param>
/// <param name="MappingName">The mapping name.</param>
/// <param name="FsCategory">The FS category.</param>
/// <param name="State">The state.</param>
/// <param name="Zip">The ZIP code.</param>
/// <param name="MappingType">The mapping type.</param>
/// <param name="Source">The source of the mapping.</param>
/// <param name="GeoCode">The geography code.</param>
/// <param name="GeoName">The geography name.</param>
/// <param name="Year">The year of the mapping.</param>
/// <param name="Quarter">The quarter of the mapping.</param>
/// <param name="Active">Indicates whether the mapping is active.</param>
public record ZipGeoMappingDto(
    Guid Id,
    string MappingName,
    ZipGeoFsCategory FsCategory,
    string State,
    string Zip,
    GeographyMappingType MappingType,
    GeographyMappingSource Source,
    string GeoCode,
    string GeoName,
    int Year,
    int? Quarter,
    bool Active);
