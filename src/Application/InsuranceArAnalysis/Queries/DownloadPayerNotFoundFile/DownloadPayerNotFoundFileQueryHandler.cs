/*
 * Serves a session's payer-not-found file, checking the session row before the file service is
 * called. A missing session gives NotFound, an empty storage path gives Invalid with a message,
 * and a null file response gives NotFound. Only when all three checks pass is the PayerValidation
 * stage acknowledged and the file returned.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadPayerNotFoundFile
{
    public class DownloadPayerNotFoundFileQueryHandler : IRequestHandler<DownloadPayerNotFoundFileQuery, Result<ArAnalysisFileResponse>>
    {
        private readonly IApplicationDbContext _context;
        private readonly IArAnalysisFileService _fileService;

        public DownloadPayerNotFoundFileQueryHandler(
            IApplicationDbContext context,
            IArAnalysisFileService fileService)
        {
            _context = context;
            _fileService = fileService;
        }

        public async Task<Result<ArAnalysisFileResponse>> Handle(
            DownloadPayerNotFoundFileQuery request,
            CancellationToken cancellationToken)
        {
            var session = await _context.ARAnalysisSessions
                .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);

            if (session == null)
                return Result.NotFound();

            // A null or empty PayerNotFoundFileStoragePath is reported as Invalid rather than
            // NotFound, so callers can tell a file that is not available yet from a session that
            // does not exist.
            if (string.IsNullOrEmpty(session.PayerNotFoundFileStoragePath))
                return Result.Invalid(new List<ValidationError>
                {
                    new("Payer-NotFound file is not yet available. It is generated when the AR analysis reaches the payer validation step.")
                });

            var response = await _fileService.GetPayerNotFoundFileAsync(request.SessionId, cancellationToken);
            if (response == null)
                return Result.NotFound();

            if (StageAcknowledgmentHelper.Acknowledge(session, ArAnalysisPipelineStage.PayerValidation))
                await _context.SaveChangesAsync(cancellationToken);

            return Result.Success(response);
        }
    }
}
