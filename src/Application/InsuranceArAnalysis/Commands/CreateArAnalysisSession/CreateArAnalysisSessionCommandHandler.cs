/*
 * Creates an AR analysis session for the caller's organization and can also store and validate an
 * uploaded intake spreadsheet. The handler first resolves the user and organization. It then
 * builds the session entity, uploads the intake file, and reopens the stored copy for validation.
 * Validation counts and status are copied onto the session, and an errors workbook is uploaded
 * when validation fails. The session and an optional stage summary are added to the context and
 * events are logged, then one SaveChangesAsync at the end persists the added entities, with save
 * failures mapped to error results.
 */
using System.Globalization;
using Ardalis.GuardClauses;
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.Extensions.Logging;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.CreateArAnalysisSession;

public class CreateArAnalysisSessionCommandHandler(
    IApplicationDbContext context,
    ICurrentUserContextService userContext,
    ICurrentOrganizationIdProvider orgProvider,
    IFileStorageService fileStorage,
    IArIntakeValidationService validationService,
    IArAnalysisFileService fileService,
    IArSessionEventLogger eventLogger,
    ILogger<CreateArAnalysisSessionCommandHandler> logger)
    : IRequestHandler<CreateArAnalysisSessionCommand, Result<CreateArAnalysisSessionResult>>
{
    public async Task<Result<CreateArAnalysisSessionResult>> Handle(
        CreateArAnalysisSessionCommand request,
        CancellationToken cancellationToken)
    {
        // This throws instead of returning an error Result, so a blank practice name surfaces as
        // an exception.
        Guard.Against.NullOrWhiteSpace(request.PracticeName, nameof(request.PracticeName));

        var currentUser = await userContext.GetCurrentUserAsync(cancellationToken);
        // A missing user or a user without a UserId returns Unauthorized before any storage or
        // database work happens.
        if (currentUser?.UserId == null)
            return Result<CreateArAnalysisSessionResult>.Unauthorized();

        // The user's own OrganizationId wins, and the provider is asked only when it is null; if
        // both are null the result is Unauthorized.
        var organizationId = currentUser.OrganizationId ?? await orgProvider.GetCurrentOrganizationIdAsync(cancellationToken);
        if (organizationId == null)
            return Result<CreateArAnalysisSessionResult>.Unauthorized();

        var sessionId = Guid.NewGuid();
        var uploadedAt = DateTimeOffset.UtcNow;
        // The timestamp is UTC and uses the invariant culture, so the month abbreviation and AM/PM
        // stay English whatever the server culture is. The name takes the form "AR Analysis -
        // <trimmed name> - <MMM dd, yyyy - h:mm tt>".
        var sessionName = $"AR Analysis - {request.PracticeName.Trim()} - {uploadedAt.ToString("MMM dd, yyyy - h:mm tt", CultureInfo.InvariantCulture)}";

        // The initial status depends only on whether a stream was supplied. A stream with an empty
        // file name still gets IntakeUploaded even though the upload block below is skipped.
        var session = new ARAnalysisSession
        {
            Id = sessionId,
            OrganizationId = organizationId.Value,
            SessionName = sessionName,
            PracticeName = request.PracticeName.Trim(),
            UploadedByUserId = currentUser.UserId,
            UploadedAt = uploadedAt,
            SourceType = request.SourceType,
            SessionStatus = request.IntakeFileStream != null ? ArAnalysisSessionStatus.IntakeUploaded : ArAnalysisSessionStatus.Draft,
            CurrentStage = null,
            TotalRowCount = null,
            IntakeFileName = null,
            IntakeFileStoragePath = null,
            PmSourceFilesJson = null
        };

        ArIntakeValidationResult? validationResult = null;
        if (request.IntakeFileStream != null && !string.IsNullOrEmpty(request.IntakeFileName))
        {
            // All of a session's files share one per-session folder, so the intake file and any
            // errors workbook sit side by side.
            var folder = $"ARAnalysis/{sessionId}";
            var uploadResult = await fileStorage.UploadAsync(
                request.IntakeFileStream,
                request.IntakeFileName,
                "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                folder,
                cancellationToken);

            // Returning here happens before the session is added to the context, so a failed
            // upload persists nothing.
            if (!uploadResult.Success || string.IsNullOrEmpty(uploadResult.Key))
            {
                logger.LogWarning("Intake file upload failed. FileName: {FileName}, Folder: {Folder}, Message: {Message}",
                    request.IntakeFileName, folder, uploadResult.Message);
                return Result<CreateArAnalysisSessionResult>.Error(string.IsNullOrEmpty(uploadResult.Message) ? "Failed to upload intake file." : $"Failed to upload intake file: {uploadResult.Message}");
            }

            session.IntakeFileName = request.IntakeFileName;
            session.IntakeFileStoragePath = uploadResult.Key;

            // Validation reads the stored copy through its storage key, not the request stream.
            await using var validationStream = await fileStorage.OpenReadAsync(uploadResult.Key, cancellationToken);
            // If the stored file cannot be reopened, the session stays IntakeUploaded with no counts and
            // no validation summary is written.
            if (validationStream != null)
            {
                validationResult = await validationService.ValidateAsync(validationStream, request.IntakeFileName, cancellationToken);
                session.TotalRowCount = validationResult.TotalRows;
                if (!string.IsNullOrWhiteSpace(validationResult.ClientEntityName))
                    session.ClientEntityName = validationResult.ClientEntityName;
                // The error counts below are counts of error entries, not of distinct rows or
                // columns.
                session.ColumnValidatedCount = validationResult.ColumnValidatedCount;
                session.ColumnErrorCount = validationResult.ColumnErrors.Count;
                session.RowValidatedCount = validationResult.RowValidatedCount;
                session.RowErrorCount = validationResult.RowErrors.Count;
                session.SessionStatus = validationResult.Success ? ArAnalysisSessionStatus.ValidationCompleted : ArAnalysisSessionStatus.ValidationFailed;

                if (!validationResult.Success)
                {
                    // Column errors come first and row errors follow, combined into one list for a
                    // single workbook.
                    var combinedErrors = validationResult.ColumnErrors.Concat(validationResult.RowErrors).ToList();
                    var errorFile = await fileService.GetDataValidationErrorsFileAsync(sessionId, combinedErrors, cancellationToken);
                    if (errorFile != null)
                    {
                        // The stream is rewound so the upload reads the generated workbook from
                        // its start.
                        errorFile.Content.Position = 0;
                        var errorUploadResult = await fileStorage.UploadAsync(
                            errorFile.Content,
                            "DataValidationErrors.xlsx",
                            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                            folder,
                            cancellationToken);
                        // A failed errors-workbook upload is not reported; the session is simply
                        // saved without DataValidationErrorsFileStoragePath.
                        if (errorUploadResult.Success && !string.IsNullOrEmpty(errorUploadResult.Key))
                            session.DataValidationErrorsFileStoragePath = errorUploadResult.Key;
                    }
                }
            }
        }

        // The session is added only after every upload step, so early returns leave nothing
        // tracked.
        context.ARAnalysisSessions.Add(session);

        if (validationResult != null)
        {
            // Counts distinct flagged rows. For example, errors at rows 4, 4 and 7 plus one error
            // with no RowIndex give 2.
            var rowsFlagged = validationResult.RowErrors
                .Where(e => e.RowIndex.HasValue)
                .Select(e => e.RowIndex!.Value)
                .Distinct()
                .Count();
            // The summary exists only when validation actually ran. RowsCorrected is always 0 at
            // this stage.
            context.ARAnalysisStageSummaries.Add(new ARAnalysisStageSummary
            {
                Id = Guid.NewGuid(),
                ARAnalysisSessionId = sessionId,
                Stage = ArAnalysisPipelineStage.ValidationResults,
                RowsAnalyzed = validationResult.TotalRows,
                RowsFlagged = rowsFlagged,
                RowsCorrected = 0,
                RowsFinalized = validationResult.RowValidatedCount,
                ItemsProcessed = validationResult.TotalRows
            });
        }

        await eventLogger.LogAsync(sessionId, ArSessionEventType.SessionCreated, cancellationToken: cancellationToken);
        // The artifact event is logged only when the intake upload succeeded and both the name and
        // the storage key were set.
        if (!string.IsNullOrEmpty(session.IntakeFileName) && !string.IsNullOrEmpty(session.IntakeFileStoragePath))
            await eventLogger.LogAsync(sessionId, ArSessionEventType.FileArtifactGenerated,
                fileName: session.IntakeFileName,
                fileStoragePath: session.IntakeFileStoragePath,
                fileKind: ArSessionFileKind.SourceUpload,
                cancellationToken: cancellationToken);

        try
        {
            await context.SaveChangesAsync(cancellationToken);
            // The validation result in the success value is null when no intake file was
            // processed.
            return Result<CreateArAnalysisSessionResult>.Success(new CreateArAnalysisSessionResult(sessionId, validationResult));
        }
        catch (Microsoft.EntityFrameworkCore.DbUpdateException dbEx)
        {
            // The inner exception's message is preferred because it usually carries the database
            // provider's detail.
            var inner = dbEx.InnerException?.Message ?? dbEx.Message;
            logger.LogError(dbEx, "Failed to save AR analysis session. Inner: {Inner}", inner);
            // These are case-insensitive substring checks tried in order, and any other message
            // falls through to the generic error.
            if (inner.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase))
                return Result<CreateArAnalysisSessionResult>.Error("Database schema is out of date. Please run migrations: dotnet ef database update.");
            if (inner.Contains("foreign key", StringComparison.OrdinalIgnoreCase))
                return Result<CreateArAnalysisSessionResult>.Error("Invalid reference (organization or user not found).");
            return Result<CreateArAnalysisSessionResult>.Error("Failed to save session. Please try again or contact support.");
        }
        catch (Exception ex)
        {
            // Any other exception is logged and turned into a generic error Result instead of
            // propagating.
            logger.LogError(ex, "Unexpected error creating AR analysis session.");
            return Result<CreateArAnalysisSessionResult>.Error("An unexpected error occurred. Please try again or contact support.");
        }
    }
}
