/*
 * Returns a downloadable Excel template for ZIP-to-geography mapping imports, chosen by the
 * request's FsCategory. The handler takes the template content from the import service, picks a
 * matching file name, and wraps both with the spreadsheet MIME type.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingTemplate;

public class GetZipGeoMappingTemplateQueryHandler : IRequestHandler<GetZipGeoMappingTemplateQuery, ZipGeoMappingTemplateResponse>
{
    private readonly IZipGeoMappingImportService _importService;

    public GetZipGeoMappingTemplateQueryHandler(IZipGeoMappingImportService importService)
    {
        _importService = importService;
    }

    public Task<ZipGeoMappingTemplateResponse> Handle(GetZipGeoMappingTemplateQuery request, CancellationToken cancellationToken)
    {
        // A category other than Medicare, Mva or Wc throws here, before any file name is chosen.
        var content = request.FsCategory switch
        {
            ZipGeoFsCategory.Medicare => _importService.GetMedicareZipGeoTemplate(),
            ZipGeoFsCategory.Mva      => _importService.GetMVAZipGeoTemplate(),
            ZipGeoFsCategory.Wc       => _importService.GetWCZipGeoTemplate(),
            _ => throw new ArgumentOutOfRangeException(nameof(request.FsCategory))
        };

        // Unknown categories have already thrown above, so this handler never reaches the fallback
        // name.
        var fileName = request.FsCategory switch
        {
            ZipGeoFsCategory.Medicare => "MedicareZIPGeographyMapTemplate.xlsx",
            ZipGeoFsCategory.Mva      => "MVAZIPGeographyMapTemplate.xlsx",
            ZipGeoFsCategory.Wc       => "WCZIPGeographyMapTemplate.xlsx",
            _ => "ZIPGeographyMapTemplate.xlsx"
        };

        // The work is synchronous, so the handler returns a completed task and never checks the
        // cancellation token.
        return Task.FromResult(new ZipGeoMappingTemplateResponse(
            content,
            fileName,
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"));
    }
}
