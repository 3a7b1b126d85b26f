/*
 * Uploads a batch of practice-management source spreadsheets for an AR analysis session and
 * records them on that session. The session is loaded first, and the handler returns NotFound if
 * it does not exist. Each file is then stored under a folder named after the session. The new
 * entries are appended to the JSON list held in PmSourceFilesJson, and the session status becomes
 * PmUploaded. One event is logged per new file, and a single SaveChangesAsync persists the session
 * changes.
 */
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadPmSourceReports;

public class UploadPmSourceReportsCommandHandler : IRequestHandler<UploadPmSourceReportsCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly IFileStorageService _fileStorage;
    private readonly IArSessionEventLogger _eventLogger;

    public UploadPmSourceReportsCommandHandler(
        IApplicationDbContext context,
        IFileStorageService fileStorage,
        IArSessionEventLogger eventLogger)
    {
        _context = context;
        _fileStorage = fileStorage;
        _eventLogger = eventLogger;
    }

    public async Task<Result> Handle(UploadPmSourceReportsCommand request, CancellationToken cancellationToken)
    {
        var session = await _context.ARAnalysisSessions
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);

        if (session is null)
        {
            return Result.NotFound();
        }

        var folder = $"ARAnalysis/{request.SessionId}";
        var newEntries = new List<PmFileEntry>();

        foreach (var file in request.Files)
        {
            var uploadResult = await _fileStorage.UploadAsync(
                file.Stream,
                file.FileName,
                "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                folder,
                cancellationToken);

            // An upload that reports success but returns no key is treated as a failure. Returning
            // here skips SaveChangesAsync, so the session's file list and status stay unchanged.
            if (!uploadResult.Success || string.IsNullOrEmpty(uploadResult.Key))
            {
                return Result.Error($"Failed to upload {file.FileName}.");
            }

            newEntries.Add(new PmFileEntry
            {
                FileName = file.FileName,
                StoragePath = uploadResult.Key,
                SizeBytes = uploadResult.Size
            });
        }

        // New entries are added after the stored ones, so repeated uploads build up the list.
        // Entries with the same file name are kept side by side, not merged.
        var existing = ParsePmSourceFilesJson(session.PmSourceFilesJson);
        existing.AddRange(newEntries);
        session.PmSourceFilesJson = JsonSerializer.Serialize(existing);
        session.SessionStatus = ArAnalysisSessionStatus.PmUploaded;

        // Events are logged only for files uploaded in this request, not for entries already
        // stored on the session.
        foreach (var entry in newEntries)
        {
            await _eventLogger.LogAsync(
                request.SessionId,
                ArSessionEventType.PmFileStored,
                null,
                entry.FileName,
                entry.StoragePath,
                ArSessionFileKind.PmSourceReport,
                null,
                cancellationToken);
        }

        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }

    /// <summary>
    /// Whitespace, malformed JSON and a JSON null all yield an empty list. In that case the stored
    /// value is replaced by just the new entries when the handler saves.
    /// </summary>
    private static List<PmFileEntry> ParsePmSourceFilesJson(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return [];
        }

        try
        {
            return JsonSerializer.Deserialize<List<PmFileEntry>>(json) ?? [];
        }
        catch
        {
            return [];
        }
    }

    /// <summary>
    /// Shape of each item in the serialized PmSourceFilesJson array; its property names become the
    /// JSON keys.
    /// </summary>
    private class PmFileEntry
    {
        public string FileName { get; set; }
        public string StoragePath { get; set; }
        public long SizeBytes { get; set; }
    }
}
