using MediatR;

namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingById;

/// <summary>
/// Represents a query to retrieve a ZIP / geography mapping by id.
/// </summary>
/// <param name="Id">The unique identifier of the ZIP / geography mapping.</param>
public record GetZipGeoMappingByIdQuery(
    Guid Id) : IRequest<GetZipGeoMappings.ZipGeoMappingDto>;
