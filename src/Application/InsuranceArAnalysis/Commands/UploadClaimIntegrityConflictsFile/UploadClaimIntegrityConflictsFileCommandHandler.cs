/*
 * Adds the claim IDs excluded in an uploaded claim-integrity conflicts workbook to an AR analysis
 * session, then restarts that session's pipeline. The request stream is buffered once and rewound,
 * so the same bytes are first parsed for exclusions and then archived under
 * ARAnalysis/{sessionId}. The storage key and the event are recorded only after the upload
 * succeeds. The session is then marked Processing at stage "Resuming" and passed to the background
 * resumer.
 */
using System.Text.Json;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Ardalis.Result;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadClaimIntegrityConflictsFile;

public class UploadClaimIntegrityConflictsFileCommandHandler
    : IRequestHandler<UploadClaimIntegrityConflictsFileCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly IFileStorageService _fileStorage;
    private readonly IArAnalysisFileService _fileService;
    private readonly IArAnalysisPipelineResumer _pipelineResumer;
    private readonly IArSessionEventLogger _eventLogger;

    public UploadClaimIntegrityConflictsFileCommandHandler(
        IApplicationDbContext context,
        IFileStorageService fileStorage,
        IArAnalysisFileService fileService,
        IArAnalysisPipelineResumer pipelineResumer,
        IArSessionEventLogger eventLogger)
    {
        _context = context;
        _fileStorage = fileStorage;
        _fileService = fileService;
        _pipelineResumer = pipelineResumer;
        _eventLogger = eventLogger;
    }

    public async Task<Result> Handle(
        UploadClaimIntegrityConflictsFileCommand request,
        CancellationToken cancellationToken)
    {
        var session = await _context.ARAnalysisSessions
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);
        // An unknown session ends the request before the stream is read, so nothing is parsed,
        // stored or saved.
        if (session == null)
            return Result.NotFound();

        using var copy = new MemoryStream();
        await request.FileStream.CopyToAsync(copy, cancellationToken);
        copy.Position = 0;

        // Parsing reads the buffer forward, which is why Position goes back to 0 before the
        // upload.
        var excludedClaimIdsFromWorkbook = _fileService.ParseClaimIntegrityConflictsExclusions(copy);
        MergeExcludedClaimIds(session, excludedClaimIdsFromWorkbook);

        copy.Position = 0;
        var folder = $"ARAnalysis/{request.SessionId}";
        var uploadResult = await _fileStorage.UploadAsync(
            copy,
            request.FileName,
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            folder,
            cancellationToken);

        // On a failed upload or empty key this returns before any save, so this call does not
        // persist the exclusions already merged into the tracked session.
        if (!uploadResult.Success || string.IsNullOrEmpty(uploadResult.Key))
            return Result.Error("Failed to upload file.");

        session.ConflictFileStoragePath = uploadResult.Key;

        await _eventLogger.LogAsync(request.SessionId, ArSessionEventType.FileUpload, "ClaimIntegrity",
            request.FileName, uploadResult.Key, ArSessionFileKind.ClaimIntegrityConflicts, null, cancellationToken);

        await _context.SaveChangesAsync(cancellationToken);

        // The status change is saved in a second step, and the resumer starts only after both
        // saves have completed.
        session.SessionStatus = ArAnalysisSessionStatus.Processing;
        session.CurrentStage = "Resuming";
        await _context.SaveChangesAsync(cancellationToken);

        _pipelineResumer.RunInBackground(request.SessionId);
        return Result.Success();
    }

    /// <summary>
    /// New IDs are trimmed and matched ignoring case; for example stored ["A1"] plus workbook [" a1
    /// ", "B2", ""] gives a list holding A1 and B2, since "a1" matches A1 and the blank entry is
    /// skipped.
    /// </summary>
    private static void MergeExcludedClaimIds(Domain.Entities.ARAnalysisSession session, IReadOnlyList<string> newIds)
    {
        var current = GetExcludedList(session.ExcludedClaimIdsJson);
        var set = new HashSet<string>(current, StringComparer.OrdinalIgnoreCase);
        foreach (var id in newIds)
        {
            if (!string.IsNullOrWhiteSpace(id))
                set.Add(id.Trim());
        }

        session.ExcludedClaimIdsJson = JsonSerializer.Serialize(set.ToList());
    }

    /// <summary>
    /// Missing, blank, JSON null or malformed text yields an empty list, so the merge then starts
    /// from the workbook IDs alone.
    /// </summary>
    private static List<string> GetExcludedList(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return new List<string>();
        try
        {
            return JsonSerializer.Deserialize<List<string>>(json) ?? new List<string>();
        }
        catch
        {
            return new List<string>();
        }
    }
}
