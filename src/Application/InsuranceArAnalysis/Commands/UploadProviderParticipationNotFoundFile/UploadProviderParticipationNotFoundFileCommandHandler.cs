/*
 * Accepts a spreadsheet for rendering-provider participation rows that had no match, and returns
 * counts that preview its contents. The incoming stream is buffered in memory and parsed twice:
 * once for resolved rows marked IN or OON, and once for all provider combinations. The same buffer
 * is then uploaded to the session's storage folder. The storage key is recorded on the session, an
 * upload event is logged, and the changes are saved. The counts are returned only when the upload
 * succeeds.
 */
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadProviderParticipationNotFoundFile;

public class UploadProviderParticipationNotFoundFileCommandHandler
    : IRequestHandler<UploadProviderParticipationNotFoundFileCommand, Result<ProviderParticipationUploadPreviewDto>>
{
    private readonly IApplicationDbContext _context;
    private readonly IFileStorageService _fileStorage;
    private readonly IArAnalysisFileService _fileService;
    private readonly IArSessionEventLogger _eventLogger;

    public UploadProviderParticipationNotFoundFileCommandHandler(
        IApplicationDbContext context,
        IFileStorageService fileStorage,
        IArAnalysisFileService fileService,
        IArSessionEventLogger eventLogger)
    {
        _context = context;
        _fileStorage = fileStorage;
        _fileService = fileService;
        _eventLogger = eventLogger;
    }

    public async Task<Result<ProviderParticipationUploadPreviewDto>> Handle(
        UploadProviderParticipationNotFoundFileCommand request,
        CancellationToken cancellationToken)
    {
        var session = await _context.ARAnalysisSessions
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);

        if (session is null)
        {
            return Result.NotFound();
        }

        // The content is read three times, by two parsers and the upload, so it is copied into a
        // seekable MemoryStream and rewound before each read.
        using var copy = new MemoryStream();
        await request.FileStream.CopyToAsync(copy, cancellationToken);
        copy.Position = 0;

        var rows = _fileService.ParseRenderingProviderParticipationResolveRows(copy);
        // Item4 is matched case-insensitively, so "in" and "In" both count. Any other value is
        // counted neither as IN nor as OON.
        var inCount = rows.Count(r => string.Equals(r.Item4, "IN", StringComparison.OrdinalIgnoreCase));
        var oonCount = rows.Count(r => string.Equals(r.Item4, "OON", StringComparison.OrdinalIgnoreCase));

        copy.Position = 0;
        var combos = _fileService.ParseAllProviderParticipationCombos(copy);
        var totalCombos = combos.Count;
        // For example, 10 combos with 4 IN and 3 OON rows gives 10 - 4 - 3 = 3 unfilled.
        var unfilledCount = totalCombos - inCount - oonCount;

        // The second parser leaves the position at the end, so without this rewind the upload
        // would read from the end of the buffer.
        copy.Position = 0;

        var folder = $"ARAnalysis/{request.SessionId}";
        var uploadResult = await _fileStorage.UploadAsync(
            copy,
            request.FileName,
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            folder,
            cancellationToken);

        // Returning here skips SaveChangesAsync, so the session keeps its previous stored path.
        if (!uploadResult.Success || string.IsNullOrEmpty(uploadResult.Key))
        {
            return Result.Error("Failed to upload file.");
        }

        // This overwrites any earlier path, so the session points only at the most recent upload.
        session.ProviderParticipationNotFoundFileStoragePath = uploadResult.Key;

        await _eventLogger.LogAsync(
            request.SessionId,
            ArSessionEventType.RenderingProvPartNotFoundFileUploaded,
            "ProviderParticipation",
            request.FileName,
            uploadResult.Key,
            ArSessionFileKind.RenderingProvPartNotFound,
            null,
            cancellationToken);

        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success(new ProviderParticipationUploadPreviewDto(
            TotalCombos: totalCombos,
            InNetworkCount: inCount,
            OutOfNetworkCount: oonCount,
            UnfilledCount: unfilledCount));
    }
}
