/*
 * Returns a session's plan-not-found file and then acknowledges the PlanValidation stage on that
 * session. The file service is queried first, so NotFound comes only from a null file response.
 * The session is loaded only to record the acknowledgment.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadPlanNotFoundFile
{
    public class DownloadPlanNotFoundFileQueryHandler : IRequestHandler<DownloadPlanNotFoundFileQuery, Result<ArAnalysisFileResponse>>
    {
        private readonly IApplicationDbContext _context;
        private readonly IArAnalysisFileService _fileService;

        public DownloadPlanNotFoundFileQueryHandler(
            IApplicationDbContext context,
            IArAnalysisFileService fileService)
        {
            _context = context;
            _fileService = fileService;
        }

        public async Task<Result<ArAnalysisFileResponse>> Handle(
            DownloadPlanNotFoundFileQuery request,
            CancellationToken cancellationToken)
        {
            var response = await _fileService.GetPlanNotFoundFileAsync(request.SessionId, cancellationToken);
            if (response == null)
                return Result.NotFound();

            var session = await _context.ARAnalysisSessions
                .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);

            // If the session row is absent, the acknowledgment is skipped and the file is still
            // returned. Changes are saved only when Acknowledge returns true.
            if (session != null && StageAcknowledgmentHelper.Acknowledge(session, ArAnalysisPipelineStage.PlanValidation))
                await _context.SaveChangesAsync(cancellationToken);

            return Result.Success(response);
        }
    }
}
