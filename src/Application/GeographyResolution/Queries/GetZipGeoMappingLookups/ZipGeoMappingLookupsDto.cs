using MeldaLix.Domain.Enums;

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

/// <summary>
/// Represents a lookup item.
/// </summary>
/// <param name="Value">The lookup value.</param>
/// <param name="Name">The lookup display name.</param>
public record LookupItemDto(
    int Value,
    string Name);
