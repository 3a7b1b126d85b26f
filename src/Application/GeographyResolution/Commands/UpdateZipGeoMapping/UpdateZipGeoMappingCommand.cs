/*
 * MediatR request with no response value that carries a mapping's Id and every field to set on it.
 */
using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.GeographyResolution.Commands.UpdateZipGeoMapping;

/// <summary>
/// Callers that omit Quarter send null, and callers that omit Active send true.
/// </summary>
public record UpdateZipGeoMappingCommand(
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
    int? Quarter = null,
    bool Active = true
) : IRequest;
