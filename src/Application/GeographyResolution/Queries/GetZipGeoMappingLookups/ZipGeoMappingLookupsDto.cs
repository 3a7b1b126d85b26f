using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingLookups;

/// <summary>
/// Represents lookup data used by ZIP / geography mapping screens.
/// </summary>
/// <param name="States">The available states.</param>
/// <param name="Years">The available years.</param>
/// <param name="MappingTypes">The available mapping types.</param>
/// <param name="Sources">The available sources.</param>
/// <param name="FsCategories">The available FS categories.</param>
public record ZipGeoMappingLookupsDto(
    IReadOnlyList<string> States,
    IReadOnlyList<int> Years,
    IReadOnlyList<LookupItemDto> MappingTypes,
    IReadOnlyList<LookupItemDto> Sources,
    IReadOnlyList<LookupItemDto> FsCategories);
