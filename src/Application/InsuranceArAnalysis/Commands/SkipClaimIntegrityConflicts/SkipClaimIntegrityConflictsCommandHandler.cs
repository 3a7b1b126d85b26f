using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Domain.Enums;
using Ardalis.Result;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SkipClaimIntegrityConflicts;

/// <summary>
/// Handles a Skip on the claim integrity step: every claim ID in the conflict file is added to the
/// session's excluded list, then the pipeline resumes.
/// </summary>
public class SkipClaimIntegrityConflictsCommandHandler : IRequestHandler<SkipClaimIntegrityConflictsCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly IFileStorageService _fileStorage;
    private readonly IArAnalysisFileService _fileService;
    private readonly IArAnalysisPipelineResumer _pipelineResumer;
    private readonly IArSessionEventLogger _eventLogger;

    public SkipClaimIntegrityConflictsCommandHandler(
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

    public async Task<Result> Handle(SkipClaimIntegrityConflictsCommand request, CancellationToken cancellationToken)
    {
        var session = await _context.ARAnalysisSessions
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);
        if (session == null)
            return Result.NotFound();

        // A session without a conflict file returns NotFound, not an error, which gives the same
        // response as a missing session.
        if (string.IsNullOrEmpty(session.ConflictFileStoragePath))
            return Result.NotFound();

        await using var stream = await _fileStorage.OpenReadAsync(session.ConflictFileStoragePath, cancellationToken);
        if (stream == null)
            return Result.Error("Conflict file could not be opened.");

        // IDs are read from the "Client Claim ID" column, so the conflict file has to keep that
        // header.
        var allIds = _fileService.ParseAllClaimIdsFromExcel(stream, "Client Claim ID");
        MergeExcludedClaimIds(session, allIds);
        StageAcknowledgmentHelper.Acknowledge(session, ArAnalysisPipelineStage.ClaimIntegrity);

        await _eventLogger.LogAsync(request.SessionId, ArSessionEventType.Skip, stage: "ClaimIntegrity", cancellationToken: cancellationToken);

        // The exclusions and the acknowledgment are saved before the status changes, so a failure
        // in the second save keeps them.
        await _context.SaveChangesAsync(cancellationToken);

        session.SessionStatus = ArAnalysisSessionStatus.Processing;
        session.CurrentStage = "Resuming";
        await _context.SaveChangesAsync(cancellationToken);
        // Continue processing from the next stage (InsFileSet) in the background so the client receives 200 immediately
        _pipelineResumer.RunInBackground(request.SessionId);
        return Result.Success();
    }

    /// <summary>
    /// Adds the new IDs to the stored exclusions. Blank IDs are dropped, IDs are trimmed, and
    /// duplicates that differ only in case are kept once, so " C1" and "c1" are stored once.
    /// </summary>
    private static void MergeExcludedClaimIds(Domain.Entities.ARAnalysisSession session, IReadOnlyList<string> newIds)
    {
        var combined = new HashSet<string>(GetExcludedList(session.ExcludedClaimIdsJson), StringComparer.OrdinalIgnoreCase);
        foreach (var id in newIds)
        {
            if (!string.IsNullOrWhiteSpace(id))
                combined.Add(id.Trim());
        }
        session.ExcludedClaimIdsJson = JsonSerializer.Serialize(combined.ToList());
    }

    /// <summary>
    /// Malformed or empty JSON yields an empty list, so the next merge replaces the earlier
    /// exclusions with only the current file's IDs.
    /// </summary>
    private static List<string> GetExcludedList(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return new List<string>();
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
