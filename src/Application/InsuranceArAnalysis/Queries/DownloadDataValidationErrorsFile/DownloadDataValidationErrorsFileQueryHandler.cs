/*
 * Passes a request for a session's data-validation-errors file straight to the file service and
 * maps the answer onto a Result, with no database access or stage acknowledgment.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadDataValidationErrorsFile
{
    public class DownloadDataValidationErrorsFileQueryHandler
        : IRequestHandler<DownloadDataValidationErrorsFileQuery, Result<ArAnalysisFileResponse>>
    {
        private readonly IArAnalysisFileService _fileService;

        public DownloadDataValidationErrorsFileQueryHandler(IArAnalysisFileService fileService)
        {
            _fileService = fileService;
        }

        public async Task<Result<ArAnalysisFileResponse>> Handle(
            DownloadDataValidationErrorsFileQuery request,
            CancellationToken cancellationToken)
        {
            var response = await _fileService.GetDataValidationErrorsFileForDownloadAsync(
                request.SessionId, cancellationToken);

            // A null response from the file service becomes NotFound, and any non-null response is
            // wrapped unchanged as Success.
            return response != null ? Result.Success(response) : Result.NotFound();
        }
    }
}
