/*
 * Reads an uploaded facility-participation workbook for an AR analysis session in three passes
 * over one buffered copy. The first pass merges the claim IDs marked for exclusion into the
 * session, the second counts analyst IN and OON answers, and the third counts all facility combos.
 * The workbook is then archived, its key stored, the upload logged, and a preview of the counts
 * returned. The session status is not changed here and no pipeline resume is started.
 */
using System.Text.Json;
using AutoMapper;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Ardalis.Result;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadFacilityParticipationNotFoundFile;

public class UploadFacilityParticipationNotFoundFileCommandHandler
    : IRequestHandler<UploadFacilityParticipationNotFoundFileCommand, Result<FacilityParticipationUploadPreviewDto>>
{
    private readonly IApplicationDbContext _context;
    private readonly IFileStorageService _fileStorage;
    private readonly IArAnalysisFileService _fileService;
    private readonly IArSessionEventLogger _eventLogger;

    public UploadFacilityParticipationNotFoundFileCommandHandler(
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

    public async Task<Result<FacilityParticipationUploadPreviewDto>> Handle(
        UploadFacilityParticipationNotFoundFileCommand request,
        CancellationToken cancellationToken)
    {
        var session = await _context.ARAnalysisSessions
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);
        if (session == null)
            return Result.NotFound();

        using var copy = new MemoryStream();
        await request.FileStream.CopyToAsync(copy, cancellationToken);
        copy.Position = 0;

        var excludedClaimIdsFromWorkbook = _fileService.ParseFacilityParticipationExclusions(copy);
        MergeExcludedClaimIds(session, excludedClaimIdsFromWorkbook);

        // Each parse pass reads the stream forward, so every pass and the upload begin with
        // Position reset to 0.
        copy.Position = 0;
        var resolveRows = _fileService.ParseFacilityParticipationResolveRows(copy);
        // Statuses match IN or OON ignoring case; rows with any other or empty status count toward
        // neither.
        var inCount = resolveRows.Count(r => string.Equals(r.AnalystStatus, "IN", StringComparison.OrdinalIgnoreCase));
        var oonCount = resolveRows.Count(r => string.Equals(r.AnalystStatus, "OON", StringComparison.OrdinalIgnoreCase));

        copy.Position = 0;
        var allCombos = _fileService.ParseAllFacilityParticipationCombos(copy);
        var totalCombos = allCombos.Count;
        // Unfilled comes from subtraction: for example, 10 combos with 4 IN rows and 3 OON rows
        // gives 3 unfilled.
        var unfilledCount = totalCombos - inCount - oonCount;

        copy.Position = 0;
        var folder = $"ARAnalysis/{request.SessionId}";
        var uploadResult = await _fileStorage.UploadAsync(
            copy,
            request.FileName,
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            folder,
            cancellationToken);

        // On upload failure nothing is saved and no preview is returned, though the merge above
        // has already changed the tracked session.
        if (!uploadResult.Success || string.IsNullOrEmpty(uploadResult.Key))
            return Result.Error("Failed to upload file.");

        session.FacilityParticipationNotFoundFileStoragePath = uploadResult.Key;

        await _eventLogger.LogAsync(request.SessionId, ArSessionEventType.FileUpload, "FacilityParticipation",
            request.FileName, uploadResult.Key, ArSessionFileKind.FacilityParticipationNotFound, null, cancellationToken);

        await _context.SaveChangesAsync(cancellationToken);

        // The excluded figure is the raw count of IDs the workbook yielded, including blanks and
        // IDs already stored, not the number newly added.
        var preview = new FacilityParticipationUploadPreviewDto(
            totalCombos,
            inCount,
            oonCount,
            unfilledCount,
            excludedClaimIdsFromWorkbook.Count);

        return Result.Success(preview);
    }

    /// <summary>
    /// New IDs are trimmed, blanks are skipped and duplicates are ignored regardless of case, while
    /// stored IDs are kept as they were.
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
    /// Missing, blank, JSON null or malformed text yields an empty list, so unreadable stored
    /// exclusions are replaced by the workbook's IDs.
    /// </summary>
    private static List<string> GetExcludedList(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return [];
        try
        {
            return JsonSerializer.Deserialize<List<string>>(json) ?? [];
        }
        catch
        {
            return [];
        }
    }
}
