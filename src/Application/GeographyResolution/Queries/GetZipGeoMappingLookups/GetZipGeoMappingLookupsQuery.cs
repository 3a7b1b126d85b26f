using MediatR;

namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingLookups;

/// <summary>
/// Represents a query to retrieve ZIP / geography mapping lookups.
/// </summary>
public record GetZipGeoMappingLookupsQuery : IRequest<ZipGeoMappingLookupsDto>;
