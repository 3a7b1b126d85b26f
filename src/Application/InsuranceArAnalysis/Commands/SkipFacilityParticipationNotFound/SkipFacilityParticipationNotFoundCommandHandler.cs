using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Domain.Enums;
using Ardalis.Result;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SkipFacilityParticipationNotFound;

/// <summary>
/// Handles a Skip on the facility participation step: every facility, payer and plan combo listed
/// in the participation file is marked OON in the session's status map, then the pipeline resumes.
/// </summary>
public class SkipFacilityParticipationNotFoundCommandHandler : IRequestHandler<SkipFacilityParticipationNotFoundCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly IFileStorageService _fileStorage;
    private readonly IArAnalysisFileService _fileService;
    private readonly IArAnalysisPipelineResumer _pipelineResumer;
    private readonly IArSessionEventLogger _eventLogger;

    public SkipFacilityParticipationNotFoundCommandHandler(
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

    public async Task<Result> Handle(SkipFacilityParticipationNotFoundCommand request, CancellationToken cancellationToken)
    {
        var session = await _context.ARAnalysisSessions
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);
        if (session == null)
            return Result.NotFound();

        // Only this path is checked, so a session paused at another step with no participation
        // file is rejected and its stored map stays unchanged.
        if (string.IsNullOrEmpty(session.FacilityParticipationNotFoundFileStoragePath))
            return Result.Error("No facility participation file is available for this session. The pipeline may be paused for a different step (e.g. Payer or Plan). Use Skip for the step that has a file available for download.");

        await using var partStream = await _fileStorage.OpenReadAsync(session.FacilityParticipationNotFoundFileStoragePath, cancellationToken);
        if (partStream == null)
            return Result.Error("Facility participation file could not be opened.");

        var allCombos = _fileService.ParseAllFacilityParticipationCombos(partStream);
        var map = DeserializeMap(session.FacilityParticipationStatusMapJson);
        // Writing by key means a combo already in the map is overwritten with OON, and repeated
        // combos in the file collapse to one entry.
        foreach (var (facilityName, payerName, planName) in allCombos)
        {
            var comboKey = BuildComboKey(facilityName, payerName, planName);
            map[comboKey] = "OON"; // in Edit Value Calculation we Add to these combos => they are OON. If they were INN they would not be in File 6 (No Facilities Participation Found)
        }
        session.FacilityParticipationStatusMapJson = JsonSerializer.Serialize(map);
        StageAcknowledgmentHelper.Acknowledge(session, ArAnalysisPipelineStage.FacilityParticipationValidation);

        // The event is logged before the first save; whether it shares that save depends on the
        // logger and cannot be assumed here.
        await _eventLogger.LogAsync(request.SessionId, ArSessionEventType.Skip, stage: "FacilityParticipation", cancellationToken: cancellationToken);

        // The skip is saved on its own before the status changes, so a failure in the second save
        // still leaves the skip recorded.
        await _context.SaveChangesAsync(cancellationToken);

        session.SessionStatus = ArAnalysisSessionStatus.Processing;
        session.CurrentStage = "Resuming";
        await _context.SaveChangesAsync(cancellationToken);
        // Continue processing from the next stage (Payer/Plan) in the background so the client receives 200 immediately
        _pipelineResumer.RunInBackground(request.SessionId);
        return Result.Success();
    }

    /// <summary>
    /// Each part is trimmed and lowercased, so " Acme ", "ACME" and "acme" give the same key, for
    /// example "acme|blue cross|ppo".
    /// </summary>
    private static string BuildComboKey(string facilityName, string payerName, string planName)
        => $"{Norm(facilityName)}|{Norm(payerName)}|{Norm(planName)}";

    /// <summary>
    /// Returns a case-insensitive map in every case; a blank, null or unreadable JSON gives an
    /// empty map, which means earlier statuses are dropped and the next save rewrites the stored
    /// map.
    /// </summary>
    private static Dictionary<string, string> DeserializeMap(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            var raw = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
            if (raw == null) return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var kvp in raw)
                result.TryAdd(kvp.Key, kvp.Value);
            return result;
        }
        catch
        {
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
    }

    private static string Norm(string? s)
        => (s ?? "").Trim().ToLowerInvariant();
}
