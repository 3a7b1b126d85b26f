/*
 * Skips the provider participation step of an analysis session. Every (provider, payer, plan) row
 * in the stored participation file is written as "OON" into the session's JSON status map, keyed
 * by a normalized pipe-joined combination. The ProviderParticipationValidation stage is then
 * acknowledged and a Skip event is logged. The session is saved twice, first with the map and
 * acknowledgment, then with status Processing and stage text "Resuming", before the pipeline
 * resumer is called. DeserializeMap and Norm make lookups ignore case and surrounding spaces.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SkipProviderParticipationNotFound;

public class SkipProviderParticipationNotFoundCommandHandler : IRequestHandler<SkipProviderParticipationNotFoundCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly IFileStorageService _fileStorage;
    private readonly IArAnalysisFileService _fileService;
    private readonly IArAnalysisPipelineResumer _pipelineResumer;
    private readonly IArSessionEventLogger _eventLogger;

    public SkipProviderParticipationNotFoundCommandHandler(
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

    public async Task<Result> Handle(SkipProviderParticipationNotFoundCommand request, CancellationToken cancellationToken)
    {
        var session = await _context.ARAnalysisSessions
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);
        if (session == null)
            return Result.NotFound();

        if (string.IsNullOrEmpty(session.ProviderParticipationNotFoundFileStoragePath))
            return Result.Error("No provider participation file is available for this session. The pipeline may be paused for a different step (e.g. Payer or Plan). Use Skip for the step that has a file available for download.");

        // A null stream returns an error before the map or the stage is touched.
        await using var partStream = await _fileStorage.OpenReadAsync(session.ProviderParticipationNotFoundFileStoragePath, cancellationToken);
        if (partStream == null)
            return Result.Error("Provider participation file could not be opened.");

        // Read all (provider, payer, plan) rows from the file and mark each of them "OON"
        // (out of network) in the status map.
        var entries = _fileService.ParseAllProviderParticipationCombos(partStream);
        // Existing entries are kept; only keys that appear in the file are added or overwritten.
        var map = DeserializeMap(session.ProviderParticipationStatusMapJson);
        foreach (var (prov, payer, plan) in entries)
        {
            // Example: ("  North Clinic", "Payer One ", "HMO") becomes "north clinic|payer
            // one|hmo", so rows that differ only in case or outer spaces collapse into one entry.
            var key = BuildComboKey(prov, payer, plan);
            map[key] = "OON";
        }
        session.ProviderParticipationStatusMapJson = JsonSerializer.Serialize(map);

        // Mark Stage 4 as acknowledged.
        StageAcknowledgmentHelper.Acknowledge(session, ArAnalysisPipelineStage.ProviderParticipationValidation);
        await _eventLogger.LogAsync(request.SessionId, ArSessionEventType.Skip, stage: "ProviderParticipation", cancellationToken: cancellationToken);

        // If this save throws, the status below is never set and the resumer is not called.
        await _context.SaveChangesAsync(cancellationToken);
        session.SessionStatus = ArAnalysisSessionStatus.Processing;
        session.CurrentStage = "Resuming";
        await _context.SaveChangesAsync(cancellationToken);

        _pipelineResumer.RunInBackground(request.SessionId);
        return Result.Success();
    }

    /// <summary>
    /// Each part goes through Norm, so a null part becomes an empty segment and lowering uses the
    /// invariant culture, keeping keys the same whatever the server's culture.
    /// </summary>
    private static string BuildComboKey(string providerName, string payerName, string planName) =>
        $"{Norm(providerName)}|{Norm(payerName)}|{Norm(planName)}";

    /// <summary>
    /// Deserialization yields a dictionary with the default case-sensitive comparer, so entries are
    /// copied into an OrdinalIgnoreCase one; TryAdd keeps the first of any keys that differ only in
    /// case. Blank, null or malformed JSON gives an empty map.
    /// </summary>
    private static Dictionary<string, string> DeserializeMap(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            var dict = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
            if (dict == null) return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var ci = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var kv in dict) ci.TryAdd(kv.Key, kv.Value);
            return ci;
        }
        catch { return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); }
    }

    /// <summary>Trim and lowercase.</summary>
    internal static string Norm(string? s) => (s ?? "").Trim().ToLowerInvariant();
}
