/*
 * Returns a session's facility-participation-not-found file by handing the request to the file
 * service. Unlike the payer and plan handlers, it reads no session row and records no stage
 * acknowledgment.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadFacilityParticipationNotFoundFile
{
    public class DownloadFacilityParticipationNotFoundFileQueryHandler
        : IRequestHandler<DownloadFacilityParticipationNotFoundFileQuery, Result<ArAnalysisFileResponse>>
    {
        private readonly IArAnalysisFileService _fileService;

        public DownloadFacilityParticipationNotFoundFileQueryHandler(IArAnalysisFileService fileService)
        {
            _fileService = fileService;
        }

        public async Task<Result<ArAnalysisFileResponse>> Handle(
            DownloadFacilityParticipationNotFoundFileQuery request,
            CancellationToken cancellationToken)
        {
            var response = await _fileService.GetFacilityParticipationNotFoundFileAsync(request.SessionId, cancellationToken);
            // A null result from the file service is reported as NotFound, and otherwise the
            // response is returned as Success.
            return response != null ? Result.Success(response) : Result.NotFound();
        }
    }
}
