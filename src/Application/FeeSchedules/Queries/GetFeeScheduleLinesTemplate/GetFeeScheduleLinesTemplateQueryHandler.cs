/*
 * Returns a downloadable spreadsheet template for the requested fee schedule line type. The first
 * switch fetches the template bytes from the import service, and the second picks a matching .xlsx
 * file name. Both go into a response along with the spreadsheet content type. The work is
 * synchronous, so the result is wrapped in an already completed Task.
 */
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLinesTemplate;

public class GetFeeScheduleLinesTemplateQueryHandler : IRequestHandler<GetFeeScheduleLinesTemplateQuery, FeeScheduleTemplateResponse>
{
    private readonly IFeeScheduleImportService _importService;

    public GetFeeScheduleLinesTemplateQueryHandler(IFeeScheduleImportService importService)
    {
        _importService = importService;
    }

    public Task<FeeScheduleTemplateResponse> Handle(GetFeeScheduleLinesTemplateQuery request, CancellationToken cancellationToken)
    {
        byte[] templateBytes;
        string fileName;

        switch (request.TemplateType)
        {
            case FeeScheduleLinesTemplateType.Medicare:
                templateBytes = _importService.GetMedicareLinesTemplate();
                break;
            case FeeScheduleLinesTemplateType.UCR:
                templateBytes = _importService.GetUCRLinesTemplate();
                break;
            case FeeScheduleLinesTemplateType.MVA:
                templateBytes = _importService.GetMVALinesTemplate();
                break;
            case FeeScheduleLinesTemplateType.WC:
                templateBytes = _importService.GetWCLinesTemplate();
                break;
            // An unlisted template type throws here, before any file name is chosen, so the
            // generic fallback name in the next switch is never reached from this method.
            default:
                throw new ArgumentOutOfRangeException(nameof(request.TemplateType));
        }

        fileName = request.TemplateType switch
        {
            FeeScheduleLinesTemplateType.Medicare => "MedicareFeeScheduleTemplate.xlsx",
            FeeScheduleLinesTemplateType.UCR => "UCRFeeScheduleTemplate.xlsx",
            FeeScheduleLinesTemplateType.MVA => "MVAFeeScheduleTemplate.xlsx",
            FeeScheduleLinesTemplateType.WC => "WCFeeScheduleTemplate.xlsx",
            _ => "FeeScheduleTemplate.xlsx"
        };

        // The content type is the Office Open XML spreadsheet MIME type, which matches the .xlsx
        // file names chosen above.
        return Task.FromResult(new FeeScheduleTemplateResponse(
            templateBytes,
            fileName,
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"));
    }
}
