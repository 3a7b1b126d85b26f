/*
 * Handles an intake workbook upload for a session. It stores the file, reads the stored copy back
 * and validates that copy, then writes the counts and the resulting status onto the session. A
 * failed validation also builds an errors workbook and stores it beside the intake, while a
 * passing one clears the errors path. The validation-results stage is then unacknowledged and its
 * summary replaced, and an upload event is logged. An older errors file is deleted only after the
 * save succeeds, and database failures are turned into user-facing messages.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadArIntakeFile;

/// <summary>
/// Stores the uploaded intake workbook, validates it, and records the counts, status, error report
/// and validation-results stage summary on the session. Nothing is persisted until the single SaveChangesAsync
/// near the end.
/// </summary>
public class UploadArIntakeFileCommandHandler : IRequestHandler<UploadArIntakeFileCommand, Result<ArIntakeValidationResult>>
{
    private readonly IApplicationDbContext _context;
    private readonly IFileStorageService _fileStorage;
    private readonly IArIntakeValidationService _validationService;
    private readonly IArAnalysisFileService _fileService;
    private readonly IArSessionEventLogger _eventLogger;
    private readonly ILogger<UploadArIntakeFileCommandHandler> _logger;

    public UploadArIntakeFileCommandHandler(
        IApplicationDbContext context,
        IFileStorageService fileStorage,
        IArIntakeValidationService validationService,
        IArAnalysisFileService fileService,
        IArSessionEventLogger eventLogger,
        ILogger<UploadArIntakeFileCommandHandler> logger)
    {
        _context = context;
        _fileStorage = fileStorage;
        _validationService = validationService;
        _fileService = fileService;
        _eventLogger = eventLogger;
        _logger = logger;
    }

    public async Task<Result<ArIntakeValidationResult>> Handle(UploadArIntakeFileCommand request, CancellationToken cancellationToken)
    {
        var session = await _context.ARAnalysisSessions
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);
        if (session == null) return Result.NotFound();

        // Both uploads below pass this same per-session folder.
        var folder = $"ARAnalysis/{request.SessionId}";
        var uploadResult = await _fileStorage.UploadAsync(
            request.FileStream,
            request.FileName,
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            folder,
            cancellationToken);

        // A failed upload or an empty key returns before the session is changed, so nothing about
        // the new file is recorded.
        if (!uploadResult.Success || string.IsNullOrEmpty(uploadResult.Key))
            return Result.Error("Failed to upload intake file.");

        session.IntakeFileName = request.FileName;
        session.IntakeFileStoragePath = uploadResult.Key;
        // Validation reads the copy fetched back from storage by its key, not the request stream.
        var readStream = await _fileStorage.OpenReadAsync(uploadResult.Key, cancellationToken);
        try
        {
            // Returning here still runs the finally block, which skips disposal when the stream is
            // null.
            if (readStream == null)
                return Result.Error("Could not read uploaded file.");

            var validationResult = await _validationService.ValidateAsync(readStream, request.FileName, cancellationToken);
            // The errors file of an earlier upload goes once the session is saved pointing elsewhere.
            var staleErrorsFile = session.DataValidationErrorsFileStoragePath;

            //// Save summary counts
            session.TotalRowCount = validationResult.TotalRows;
            session.ColumnValidatedCount = validationResult.ColumnValidatedCount;
            session.ColumnErrorCount = validationResult.ColumnErrors.Count;
            session.RowValidatedCount = validationResult.RowValidatedCount;
            session.RowErrorCount = validationResult.RowErrors.Count;
            session.SessionStatus = validationResult.Success ? ArAnalysisSessionStatus.ValidationCompleted : ArAnalysisSessionStatus.ValidationFailed;

            if (!validationResult.Success)
            {
                // In the list passed to the errors-file builder, column errors come first and row
                // errors follow.
                var allErrors = validationResult.ColumnErrors.Concat(validationResult.RowErrors).ToList();
                var errFile = await _fileService.GetDataValidationErrorsFileAsync(request.SessionId, allErrors, cancellationToken);
                // If no errors file is built, or its upload fails, the old path stays on the
                // session. The stale-file check after the save then finds the path unchanged and
                // deletes nothing.
                if (errFile != null)
                {
                    // The content is rewound so the upload reads it from the start, not from
                    // wherever the builder left the position.
                    errFile.Content.Position = 0;
                    var dveUpload = await _fileStorage.UploadAsync(
                        errFile.Content,
                        "DataValidationErrors.xlsx",
                        "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                        folder,
                        cancellationToken);
                    if (dveUpload.Success && !string.IsNullOrEmpty(dveUpload.Key))
                        session.DataValidationErrorsFileStoragePath = dveUpload.Key;
                }
            }
            else
            {
                // Clearing the path on success makes any earlier errors file stale, so it is
                // deleted after the save.
                session.DataValidationErrorsFileStoragePath = null;
            }

            // Reset acknowledgment so the next stage acknowledgment starts fresh (must-acknowledge)
            StageAcknowledgmentHelper.Unacknowledge(session, ArAnalysisPipelineStage.ValidationResults);

            // Existing validation-results summaries are removed before adding one, so each save leaves exactly
            // one per session.
            var existing = await _context.ARAnalysisStageSummaries
                .Where(s => s.ARAnalysisSessionId == request.SessionId && s.Stage == ArAnalysisPipelineStage.ValidationResults)
                .ToListAsync(cancellationToken);
            if (existing.Count > 0)
                _context.ARAnalysisStageSummaries.RemoveRange(existing);
            // RowsFlagged counts the distinct row indexes among row errors and ignores errors that
            // have no index; for example, errors on rows 4, 4 and 9 give 2. RowsCorrected starts
            // at 0, and RowsFinalized takes the validated row count.
            _context.ARAnalysisStageSummaries.Add(new ARAnalysisStageSummary
            {
                Id = Guid.NewGuid(),
                ARAnalysisSessionId = request.SessionId,
                Stage = ArAnalysisPipelineStage.ValidationResults,
                RowsAnalyzed = validationResult.TotalRows,
                RowsFlagged = validationResult.RowErrors.Where(e => e.RowIndex.HasValue).Select(e => e.RowIndex!.Value).Distinct().Count(),
                RowsCorrected = 0,
                RowsFinalized = validationResult.RowValidatedCount,
                ItemsProcessed = validationResult.TotalRows
            });

            // The event carries the file name, the intake storage key and the InputIntake kind,
            // and the other arguments are null.
            await _eventLogger.LogAsync(request.SessionId, ArSessionEventType.FileUpload, null, request.FileName, uploadResult.Key, ArSessionFileKind.InputIntake, null, cancellationToken);

            try
            {
                await _context.SaveChangesAsync(cancellationToken);
                // A file is deleted only when the path changed, so the errors file the session
                // still points to is kept. For example, a passing upload after a failing one sets
                // the path to null and deletes the old file.
                if (staleErrorsFile != null && staleErrorsFile != session.DataValidationErrorsFileStoragePath)
                    await _fileStorage.DeleteAsync(staleErrorsFile, cancellationToken);
                return Result.Success(validationResult);
            }
            catch (DbUpdateException dbEx)
            {
                // The inner exception's message is used when present, and the checks below match
                // text in it.
                var dbMessage = dbEx.InnerException?.Message ?? dbEx.Message;
                _logger.LogError(dbEx, "Failed to save intake update. Inner: {Inner}", dbMessage);
                // Matches are case-insensitive substrings. The first check that matches decides
                // the message, and anything else gets the generic one.
                if (dbMessage.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase))
                    return Result.Error("Database schema is out of date. Please run migrations: dotnet ef database update.");
                if (dbMessage.Contains("foreign key", StringComparison.OrdinalIgnoreCase))
                    return Result.Error("Invalid reference. Session may have been deleted.");
                return Result.Error("Failed to save intake. Please try again or contact support.");
            }
            catch (Exception ex)
            {
                // This also catches a failure of DeleteAsync, which runs after the save has
                // already committed.
                _logger.LogError(ex, "Unexpected error uploading intake file.");
                return Result.Error("An unexpected error occurred. Please try again or contact support.");
            }
        }
        finally
        {
            // This runs on every exit after the stream is opened, including the early returns and
            // any exception from validation or from building the errors file, since those are not
            // caught here.
            if (readStream != null)
                await readStream.DisposeAsync();
        }
    }
}
