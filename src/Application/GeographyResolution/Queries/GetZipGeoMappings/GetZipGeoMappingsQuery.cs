using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappings;

/// <summary>
/// FsCategory, State, Zip, Year and Active match exactly; Search and the Filter members match
/// part of a column.
/// </summary>
public record GetZipGeoMappingsQuery(
    ZipGeoFsCategory? FsCategory = null,
    string? State = null,
    string? Zip = null,
    int? Year = null,
    bool? Active = null,
    string? Search = null,
    string? SearchField = null,
    string? SearchFields = null,
    string? FilterMappingName = null,
    string? FilterStateZip = null,
    string? FilterGeo = null,
    string? SortBy = null,
    string? SortOrder = null,
    int PageNumber = 1,
    int PageSize = 10) : IRequest<PaginatedList<ZipGeoMappingDto>>;
