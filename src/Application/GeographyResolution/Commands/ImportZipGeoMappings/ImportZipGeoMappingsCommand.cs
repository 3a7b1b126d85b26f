/*
 * MediatR request that carries an uploaded file's stream and name plus a category, answered with a
 * ZipGeoMappingImportResult.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.GeographyResolution.Commands.ImportZipGeoMappings;

public record ImportZipGeoMappingsCommand(
    ZipGeoFsCategory FsCategory,
    Stream FileStream,
    string FileName
) : IRequest<ZipGeoMappingImportResult>;
