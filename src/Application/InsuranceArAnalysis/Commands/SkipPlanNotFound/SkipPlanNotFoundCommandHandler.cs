/*
 * Skips the plan validation step of an analysis session by excluding every claim ID parsed from
 * the session's stored Plan-NotFound spreadsheet. It acknowledges the PlanValidation stage and
 * logs a Skip event. After a first save, the session is set to Processing with stage text
 * "Resuming" in a second save, and only then passed to the pipeline resumer. The private helpers
 * convert the exclusion JSON to a case-insensitive set and back.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SkipPlanNotFound;

public class SkipPlanNotFoundCommandHandler : IRequestHandler<SkipPlanNotFoundCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly IFileStorageService _fileStorage;
    private readonly IArAnalysisFileService _fileService;
    private readonly IArAnalysisPipelineResumer _pipelineResumer;
    private readonly IArSessionEventLogger _eventLogger;

    public SkipPlanNotFoundCommandHandler(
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

    public async Task<Result> Handle(SkipPlanNotFoundCommand request, CancellationToken cancellationToken)
    {
        var session = await _context.ARAnalysisSessions
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);
        if (session == null)
            return Result.NotFound();

        // Only this step's file path is checked, so a session whose file exists for a different
        // step gets an error here instead of a skip.
        if (string.IsNullOrEmpty(session.PlanNotFoundFileStoragePath))
            return Result.Error("No Plan-NotFound file is available for this session. The pipeline may be paused for a different step (e.g. Payer-NotFound or Provider Participation). Use Skip for the step that has a file available for download.");

        await using var planStream = await _fileStorage.OpenReadAsync(session.PlanNotFoundFileStoragePath, cancellationToken);
        if (planStream == null)
            return Result.Error("Plan-NotFound file could not be opened.");

        // Claim IDs are read from the "Client Claim ID" column, the same header the payer skip
        // uses.
        var claimIds = _fileService.ParseAllClaimIdsFromExcel(planStream, "Client Claim ID");
        MergeExcludedClaimIds(session, claimIds);
        StageAcknowledgmentHelper.Acknowledge(session, ArAnalysisPipelineStage.PlanValidation);

        await _eventLogger.LogAsync(request.SessionId, ArSessionEventType.Skip, stage: "PlanValidation", cancellationToken: cancellationToken);
        // Exclusions and acknowledgment are committed before the status change; a failure here
        // leaves the status as it was and never reaches the resumer.
        await _context.SaveChangesAsync(cancellationToken);
        session.SessionStatus = ArAnalysisSessionStatus.Processing;
        session.CurrentStage = "Resuming";
        await _context.SaveChangesAsync(cancellationToken);

        _pipelineResumer.RunInBackground(request.SessionId);

        return Result.Success();
    }

    /// <summary>
    /// Existing entries are deduplicated case-insensitively as they enter the set, and new IDs are
    /// trimmed and skipped when blank, so merging the same file again adds nothing already present.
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
    /// Any JSON that is blank, null or fails to parse yields an empty list rather than an error.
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
