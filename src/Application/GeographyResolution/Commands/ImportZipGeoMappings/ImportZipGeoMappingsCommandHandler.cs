/*
 * Handles a ZIP mapping import request by passing its category, stream and file name straight to
 * the import service, which does the parsing and saving.
 */
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.GeographyResolution.Commands.ImportZipGeoMappings;

public class ImportZipGeoMappingsCommandHandler : IRequestHandler<ImportZipGeoMappingsCommand, ZipGeoMappingImportResult>
{
    private readonly IZipGeoMappingImportService _importService;

    public ImportZipGeoMappingsCommandHandler(IZipGeoMappingImportService importService)
    {
        _importService = importService;
    }

    public async Task<ZipGeoMappingImportResult> Handle(ImportZipGeoMappingsCommand request, CancellationToken cancellationToken)
    {
        // The service's result is returned unchanged, and this handler neither reads nor disposes
        // the stream.
        return await _importService.ImportAsync(request.FsCategory, request.FileStream, request.FileName, cancellationToken);
    }
}
