/*
 * Skips the payer validation step of an analysis session. The claim IDs in the session's stored
 * Payer-NotFound spreadsheet are merged into its JSON exclusion list. The PayerValidation stage is
 * then acknowledged and a Skip event is logged. The session is saved, set to Processing and handed
 * to the pipeline resumer. The two private helpers only turn the stored JSON into a
 * case-insensitive set and back.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SkipPayerNotFound;

public class SkipPayerNotFoundCommandHandler : IRequestHandler<SkipPayerNotFoundCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly IFileStorageService _fileStorage;
    private readonly IArAnalysisFileService _fileService;
    private readonly IArAnalysisPipelineResumer _pipelineResumer;
    private readonly IArSessionEventLogger _eventLogger;

    public SkipPayerNotFoundCommandHandler(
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

    public async Task<Result> Handle(SkipPayerNotFoundCommand request, CancellationToken cancellationToken)
    {
        var session = await _context.ARAnalysisSessions
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);
        if (session == null)
            return Result.NotFound();

        if (string.IsNullOrEmpty(session.PayerNotFoundFileStoragePath))
            return Result.Error("No Payer-NotFound file is available for this session. The pipeline may be paused for a different step (e.g. Plan-NotFound). Use Skip for the step that has a file available for download.");

        // The file is opened only when a storage path exists; a null stream ends the request with
        // an error before any session field changes.
        await using var stream = await _fileStorage.OpenReadAsync(session.PayerNotFoundFileStoragePath, cancellationToken);
        if (stream == null)
            return Result.Error("Payer-NotFound file could not be opened.");

        var claimIds = _fileService.ParseAllClaimIdsFromExcel(stream, "Client Claim ID");
        MergeExcludedClaimIds(session, claimIds);
        StageAcknowledgmentHelper.Acknowledge(session, ArAnalysisPipelineStage.PayerValidation);

        await _eventLogger.LogAsync(request.SessionId, ArSessionEventType.Skip, stage: "PayerValidation", cancellationToken: cancellationToken);
        // The first save commits the exclusions and the acknowledgment; if it throws, the status
        // change below is never applied and the session keeps its earlier status.
        await _context.SaveChangesAsync(cancellationToken);
        session.SessionStatus = ArAnalysisSessionStatus.Processing;
        session.CurrentStage = "Resuming";
        await _context.SaveChangesAsync(cancellationToken);

        _pipelineResumer.RunInBackground(request.SessionId);

        return Result.Success();
    }

    /// <summary>
    /// Example: stored ["A1"] plus parsed ["a1", " B2 ", ""] gives ["A1", "B2"], because matching
    /// ignores case, the first spelling seen is kept, blanks are dropped and new IDs are trimmed;
    /// stored entries are not trimmed.
    /// </summary>
    private static void MergeExcludedClaimIds(Domain.Entities.ARAnalysisSession session, IReadOnlyList<string> newIds)
    {
        var existing = GetExcludedList(session.ExcludedClaimIdsJson);
        var set = new HashSet<string>(existing, StringComparer.OrdinalIgnoreCase);
        foreach (var id in newIds)
        {
            if (!string.IsNullOrWhiteSpace(id)) set.Add(id.Trim());
        }
        session.ExcludedClaimIdsJson = JsonSerializer.Serialize(set.ToList());
    }

    /// <summary>
    /// Blank, literal null or malformed JSON all give an empty list, so an unreadable stored value
    /// is overwritten by just the new IDs.
    /// </summary>
    private static List<string> GetExcludedList(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return new List<string>();
        try
        {
            return JsonSerializer.Deserialize<List<string>>(json) ?? new List<string>();
        }
        catch { return new List<string>(); }
    }
}
