/*
 * Fetches the intake file for an AR analysis session through the file service and reports it as a
 * Result, touching neither the database context nor any pipeline stage.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadIntakeFile
{
    public class DownloadIntakeFileQueryHandler : IRequestHandler<DownloadIntakeFileQuery, Result<ArAnalysisFileResponse>>
    {
        private readonly IArAnalysisFileService _fileService;

        public DownloadIntakeFileQueryHandler(IArAnalysisFileService fileService)
        {
            _fileService = fileService;
        }

        public async Task<Result<ArAnalysisFileResponse>> Handle(
            DownloadIntakeFileQuery request,
            CancellationToken cancellationToken)
        {
            var response = await _fileService.GetIntakeFileAsync(request.SessionId, cancellationToken);
            // Only a null response maps to NotFound, and every other response is Success.
            return response != null ? Result.Success(response) : Result.NotFound();
        }
    }
}
