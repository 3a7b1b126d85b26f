/*
 * Serves the claim-integrity conflicts file for an AR analysis session and, once the file is
 * found, records the ClaimIntegrity stage acknowledgment on that session. The file service is
 * asked first. The session row is read only after a non-null response, so a missing file returns
 * NotFound without touching the database.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadClaimIntegrityConflictsFile
{
    public class DownloadClaimIntegrityConflictsFileQueryHandler
        : IRequestHandler<DownloadClaimIntegrityConflictsFileQuery, Result<ArAnalysisFileResponse>>
    {
        private readonly IApplicationDbContext _context;
        private readonly IArAnalysisFileService _fileService;

        public DownloadClaimIntegrityConflictsFileQueryHandler(
            IApplicationDbContext context,
            IArAnalysisFileService fileService)
        {
            _context        = context;
            _fileService    = fileService;
        }

        public async Task<Result<ArAnalysisFileResponse>> Handle(
            DownloadClaimIntegrityConflictsFileQuery request,
            CancellationToken cancellationToken)
        {
            var response = await _fileService.GetClaimIntegrityConflictsFileAsync(
                request.SessionId, cancellationToken);

            if (response == null)
                return Result.NotFound();

            var session = await _context.ARAnalysisSessions
                .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);

            // A missing session row does not fail the request, and the file is still returned.
            // SaveChangesAsync runs only when Acknowledge returns true, so a false result writes
            // nothing.
            if (session != null && StageAcknowledgmentHelper.Acknowledge(session, ArAnalysisPipelineStage.ClaimIntegrity))
                await _context.SaveChangesAsync(cancellationToken);

            return Result.Success(response);
        }
    }
}
