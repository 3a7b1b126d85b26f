/*
 * Returns the provider-participation not-found file for an AR analysis session and, when that file
 * exists, records that the session's provider participation validation stage was acknowledged. The
 * file lookup runs first, and a missing file returns NotFound without loading or changing the
 * session. After that, the session is loaded by its id and the acknowledgment helper is applied to
 * it.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadProviderParticipationNotFoundFile;

public class DownloadProviderParticipationNotFoundFileQueryHandler
    : IRequestHandler<DownloadProviderParticipationNotFoundFileQuery, Result<ArAnalysisFileResponse>>
{
    private readonly IApplicationDbContext _context;
    private readonly IArAnalysisFileService _fileService;

    public DownloadProviderParticipationNotFoundFileQueryHandler(
        IApplicationDbContext context,
        IArAnalysisFileService fileService)
    {
        _context = context;
        _fileService = fileService;
    }

    public async Task<Result<ArAnalysisFileResponse>> Handle(
        DownloadProviderParticipationNotFoundFileQuery request,
        CancellationToken cancellationToken)
    {
        var response = await _fileService.GetProviderParticipationNotFoundFileAsync(
            request.SessionId, cancellationToken);

        if (response == null)
        {
            return Result.NotFound();
        }

        // Record stage-4 download acknowledgment.
        var session = await _context.ARAnalysisSessions
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);

        // SaveChangesAsync runs only when Acknowledge returns true. If the session is not found,
        // this step is skipped and the file is still returned as Success.
        if (session != null && StageAcknowledgmentHelper.Acknowledge(session, ArAnalysisPipelineStage.ProviderParticipationValidation))
        {
            await _context.SaveChangesAsync(cancellationToken);
        }

        return Result.Success(response);
    }
}
