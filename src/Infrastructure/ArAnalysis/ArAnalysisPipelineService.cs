/*
 * Drives a session's pipeline in one call. It reads the intake file, drops excluded claims and
 * records claim matching, then runs the integrity check and four validation checks in a fixed
 * order; each check returns true when it has paused the session. Once a check pauses, the run
 * stops and the later checks are not entered, and the next run starts again from intake. The
 * checks share master data loaded once per run, along with the session's stored statuses, file
 * paths and IN/OON maps, and AddSummary rows that are saved with the session. When no check
 * pauses, the value stage runs and the session either ends Completed or waits for the user.
 */
using System.Globalization;
using System.Text.Json;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// Runs a session from where it stands: the intake rows less the excluded claims, claim matching,
/// claim integrity, then payer, plan, rendering-provider participation and facility participation
/// validation, then the value stage. A stage that finds rows it cannot match writes the file its
/// Download query returns, leaves the session pending the user and ends the run; the stage's
/// Upload, Skip or ConfirmContinueStage command starts the next run, which checks that stage again
/// on what is left. A validation stage once passed is not checked again.
/// </summary>
public partial class ArAnalysisPipelineService : IArAnalysisPipelineService
{
    /// <summary>
    /// These names become the session's CurrentStage and are sent with stage notifications;
    /// PauseAsync also puts them in its storage error message.
    /// </summary>
    private const string ClaimIntegrityStage = "Claim Integrity";
    private const string PayerStage = "Payer Validation";
    private const string PlanStage = "Plan Validation";
    private const string ProviderParticipationStage = "Provider Participation Validation";
    private const string FacilityParticipationStage = "Facility Participation Validation";

    /// <summary>
    /// ParseDate accepts only these exact patterns under the invariant culture, so a value with a
    /// time part or another separator parses to null.
    /// </summary>
    private static readonly string[] DateFormats = ["MM/dd/yyyy", "M/d/yyyy", "M/d/yy", "yyyy-MM-dd"];

    /// <summary>The fields every line of one claim must share, with the names the conflict file gives them.</summary>
    private static readonly (string Name, Func<ArIntakeRowDto, string> Value)[] ClaimLevelFields =
    [
        ("Client Entity Name", r => r.ClientEntityName),
        ("Billing Provider Name", r => r.BillingProviderName),
        ("Patient Name", r => r.PatientName),
        ("Patient DOB", r => r.PatientDob),
        ("Primary Payer Name", r => r.PrimaryPayerName),
        ("Primary Plan Name", r => r.PrimaryPlanName),
        ("Secondary Payer Name", r => r.SecondaryPayerName),
        ("Secondary Plan Name", r => r.SecondaryPlanName)
    ];

    private readonly IApplicationDbContext _context;
    private readonly IFileStorageService _fileStorage;
    private readonly IArAnalysisFileService _fileService;
    private readonly IArSessionEventLogger _eventLogger;
    private readonly IPipelineProgressNotifier _notifier;
    private readonly ILogger<ArAnalysisPipelineService> _logger;
    /// <summary>
    /// Used to resolve the value stage only when a run gets that far.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;

    public ArAnalysisPipelineService(
        IApplicationDbContext context,
        IFileStorageService fileStorage,
        IArAnalysisFileService fileService,
        IArSessionEventLogger eventLogger,
        IPipelineProgressNotifier notifier,
        ILogger<ArAnalysisPipelineService> logger,
        IServiceProvider serviceProvider)
    {
        _context = context;
        _fileStorage = fileStorage;
        _fileService = fileService;
        _eventLogger = eventLogger;
        _notifier = notifier;
        _logger = logger;
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Intake, claim matching and the integrity check run again on every call, so new exclusions
    /// take effect at once.
    /// </summary>
    public async Task<ArPipelineResult> RunAsync(Guid sessionId, CancellationToken cancellationToken = default)
    {
        var session = await _context.ARAnalysisSessions.FirstOrDefaultAsync(s => s.Id == sessionId, cancellationToken);
        // A missing session yields a result with an error, which the background resumer treats as
        // a failure.
        if (session == null)
            return new ArPipelineResult(sessionId, null, null, "The session was not found.");

        // Before StartArAnalysis and after the end there is nothing to run.
        if (session.SessionStatus is not (ArAnalysisSessionStatus.Processing or ArAnalysisSessionStatus.ConflictResolution
            or ArAnalysisSessionStatus.EnrichmentPending or ArAnalysisSessionStatus.EnrichmentCompleted))
        {
            _logger.LogInformation("AR session {SessionId}: nothing to run at status {Status}.", sessionId, session.SessionStatus);
            return Result(session);
        }

        // Marked Processing before the stages run; a stage that pauses replaces this with
        // ConflictResolution or EnrichmentPending.
        session.SessionStatus = ArAnalysisSessionStatus.Processing;
        await EnterStageAsync(session, "Intake", cancellationToken);
        // Throws when the session has no readable intake file, which ends the run before any
        // check.
        var allRows = await ReadIntakeAsync(session, cancellationToken);
        // Unreadable or missing JSON gives an empty exclusion list. Ids match ignoring case
        // against each row's trimmed id, so a stored "ab1" excludes every line whose id trims to
        // AB1, such as " AB1 ".
        var excluded = new HashSet<string>(ReadJson<List<string>>(session.ExcludedClaimIdsJson) ?? [], StringComparer.OrdinalIgnoreCase);
        var rows = allRows.Where(r => !excluded.Contains(r.ClientClaimId.Trim())).ToList();

        await EnterStageAsync(session, "Claim Matching", cancellationToken);
        // Gets both lists so its summary can count the lines removed by exclusion.
        MatchClaims(session, allRows, rows);

        if (await CheckClaimIntegrityAsync(session, rows, cancellationToken))
            return Result(session);

        // Loaded only once the integrity check passes, and shared by all four validation checks of
        // this run.
        var matches = await ArAnalysisMasterData.LoadAsync(_context, session.OrganizationId, cancellationToken);
        // The || chain short-circuits: the first check that pauses returns true, and the later
        // checks are not run.
        if (await CheckPayersAsync(session, rows, matches, cancellationToken)
            || await CheckPlansAsync(session, rows, matches, cancellationToken)
            || await CheckProviderParticipationAsync(session, rows, matches, cancellationToken)
            || await CheckFacilityParticipationAsync(session, rows, matches, cancellationToken))
            return Result(session);

        // The counts are claims, not lines. With 10 claims in the file and 2 excluded, the summary
        // holds 10, 2 and 8, plus the number of IN/OON answers in each participation map.
        session.ResolutionSummaryJson = JsonSerializer.Serialize(new ResolutionSummaryDto(
            CountClaims(allRows),
            CountClaims(allRows) - CountClaims(rows),
            CountClaims(rows),
            ReadMap(session.ProviderParticipationStatusMapJson).Count,
            ReadMap(session.FacilityParticipationStatusMapJson).Count));

        await EnterStageAsync(session, "Value Calculation", cancellationToken);
        // Its effect on the session is read afterwards through ValueCalculationStatus and the
        // status checks below.
        await RunValueStageAsync(session, rows, cancellationToken);

        // The value stage may stop to wait for the user's choice or input; its command resumes.
        if (session.ValueCalculationStatus is ArValidationStepStatus.AwaitingInput or ArValidationStepStatus.AwaitingFsModeSelection
            or ArValidationStepStatus.AwaitingCustomFs or ArValidationStepStatus.AwaitingMedicarePercentage or ArValidationStepStatus.WaitingForApproval)
        {
            // A status the value stage set itself is kept; only the Processing set at the start
            // turns into EnrichmentPending.
            if (session.SessionStatus == ArAnalysisSessionStatus.Processing)
                session.SessionStatus = ArAnalysisSessionStatus.EnrichmentPending;
            await _context.SaveChangesAsync(cancellationToken);
            await _notifier.NotifyStageChangedAsync(session.Id, session.CurrentStage ?? "Value Calculation", session.ValueCalculationStatus.ToString()!, "Waiting for the user.", cancellationToken);
            return Result(session);
        }

        session.SessionStatus = ArAnalysisSessionStatus.Completed;
        session.CurrentStage = "Completed";
        await _context.SaveChangesAsync(cancellationToken);
        await _notifier.NotifyStageChangedAsync(session.Id, "Completed", session.SessionStatus.ToString(), cancellationToken: cancellationToken);
        return Result(session);
    }

    /// <summary>
    /// Carries no error, so the resumer records nothing for paused or finished runs.
    /// </summary>
    private static ArPipelineResult Result(ARAnalysisSession session) => new(session.Id, session.SessionStatus, session.CurrentStage);

    /// <summary>
    /// Saves on entering each stage, so the stored CurrentStage shows where a run that later throws
    /// stopped; the failure record reads that value.
    /// </summary>
    private async Task EnterStageAsync(ARAnalysisSession session, string stage, CancellationToken cancellationToken)
    {
        session.CurrentStage = stage;
        await _context.SaveChangesAsync(cancellationToken);
        await _notifier.NotifyStageChangedAsync(session.Id, stage, ArValidationStepStatus.InProgress.ToString(), cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Buffers the whole file in memory and rewinds it before ArIntakeReader reads it.
    /// </summary>
    private async Task<IReadOnlyList<ArIntakeRowDto>> ReadIntakeAsync(ARAnalysisSession session, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(session.IntakeFileStoragePath))
            throw new InvalidOperationException("The session has no intake file.");
        await using var stream = await _fileStorage.OpenReadAsync(session.IntakeFileStoragePath, cancellationToken)
            ?? throw new InvalidOperationException("The intake file of the session could not be opened.");
        using var content = new MemoryStream();
        await stream.CopyToAsync(content, cancellationToken);
        content.Position = 0;
        return ArIntakeReader.Read(content);
    }

    private void MatchClaims(ARAnalysisSession session, IReadOnlyList<ArIntakeRowDto> allRows, IReadOnlyList<ArIntakeRowDto> rows)
    {
        // ClaimsPassedCount is null only until a run first stores it. So the claim-matching
        // summary is added once, while the count is refreshed on every run because exclusions can
        // grow between runs.
        if (session.ClaimsPassedCount == null)
            AddSummary(_context, session, ArAnalysisPipelineStage.ClaimMatching, allRows.Count, allRows.Count - rows.Count, rows.Count, null, CountClaims(rows));
        session.ClaimsPassedCount = CountClaims(rows);
        StageAcknowledgmentHelper.Acknowledge(session, ArAnalysisPipelineStage.ClaimMatching);
    }

    /// <summary>A claim whose lines disagree on a claim-level field is a conflict; each of its lines goes in the file.</summary>
    private async Task<bool> CheckClaimIntegrityAsync(ARAnalysisSession session, IReadOnlyList<ArIntakeRowDto> rows, CancellationToken cancellationToken)
    {
        await EnterStageAsync(session, ClaimIntegrityStage, cancellationToken);
        // Lines group by trimmed claim id, ignoring case. A field conflicts when its normalized
        // values differ: "X Health" and " x health" agree, but "X Health" and "Y Health" make the
        // claim a conflict naming Primary Payer Name.
        var conflicts = rows
            .GroupBy(r => r.ClientClaimId.Trim(), StringComparer.OrdinalIgnoreCase)
            .Select(claim => (Lines: claim.ToList(), Fields: ClaimLevelFields
                .Where(f => claim.Select(r => Norm(f.Value(r))).Distinct().Count() > 1)
                .Select(f => f.Name)
                .ToList()))
            .Where(c => c.Fields.Count > 0)
            .ToList();

        // wasPassed is true when the count stored by an earlier run is 0. So a clean result adds
        // its summary only when that count was anything else, such as after conflicts are cleared.
        var wasPassed = session.ConflictsDetectedCount == 0;
        session.ConflictsDetectedCount = conflicts.Count;
        // The list of conflicting claim ids is rewritten on every run, as an empty list when none
        // remain.
        session.ConflictingClaimIdsJson = JsonSerializer.Serialize(conflicts.Select(c => c.Lines[0].ClientClaimId.Trim()).ToList());
        if (conflicts.Count == 0)
        {
            if (!wasPassed)
                AddSummary(_context, session, ArAnalysisPipelineStage.ClaimIntegrity, rows.Count, 0, rows.Count, 0, CountClaims(rows));
            session.ConflictFileStoragePath = null;
            StageAcknowledgmentHelper.Acknowledge(session, ArAnalysisPipelineStage.ClaimIntegrity);
            return false;
        }

        // Every line of each conflicting claim goes in the file, with a reason that lists all
        // differing fields joined by semicolons.
        var fileRows = conflicts
            .SelectMany(c => c.Lines.Select(r => new ClaimIntegrityConflictRowDto(
                r.ClientClaimId, r.ClientEntityName, r.BillingProviderName, r.RenderingProviderName, r.PatientName, r.PatientDob,
                r.DateOfService, r.PrimaryPayerName, r.PrimaryPlanName, r.SecondaryPayerName, r.SecondaryPlanName, r.LocationName,
                string.Join("; ", c.Fields.Select(f => $"{f} differs between the claim's lines")))))
            .ToList();
        // Flagged and finalized count lines, while the not-found figure counts conflicting claims.
        AddSummary(_context, session, ArAnalysisPipelineStage.ClaimIntegrity, rows.Count, fileRows.Count, rows.Count - fileRows.Count, conflicts.Count, CountClaims(rows));
        await PauseAsync(session, key => session.ConflictFileStoragePath = key, ArAnalysisPipelineStage.ClaimIntegrity, ClaimIntegrityStage,
            _fileService.GenerateClaimIntegrityConflictsFile(fileRows), ArSessionFileKind.ClaimIntegrityConflicts, cancellationToken);
        return true;
    }

    private async Task<bool> CheckPayersAsync(ARAnalysisSession session, IReadOnlyList<ArIntakeRowDto> rows, ArAnalysisMasterData matches, CancellationToken cancellationToken)
    {
        // A passed stage is skipped on later runs even if the rows have changed.
        if (session.PayerValidationStatus == ArValidationStepStatus.Passed)
            return false;
        await EnterStageAsync(session, PayerStage, cancellationToken);

        // A blank primary payer name and an unknown one both land here.
        var unmatched = rows.Where(r => matches.Payer(r) == null).ToList();
        // Not-found counts distinct normalized payer names, so one unknown payer on 50 lines
        // counts once.
        AddSummary(_context, session, ArAnalysisPipelineStage.PayerValidation, rows.Count, unmatched.Count, rows.Count - unmatched.Count,
            unmatched.Select(r => Norm(r.PrimaryPayerName)).Distinct().Count(), CountClaims(rows));
        if (unmatched.Count == 0)
        {
            session.PayerValidationStatus = ArValidationStepStatus.Passed;
            session.PayerNotFoundFileStoragePath = null;
            return false;
        }

        // One file row per payer name and claim, so a claim with several lines for the same
        // unknown payer appears once.
        var fileRows = unmatched
            .Select(r => new PayerNotFoundRowDto(r.PrimaryPayerName, r.ClientClaimId.Trim()))
            .DistinctBy(r => (Norm(r.PrimaryPayerName), Norm(r.ClientClaimId)))
            .ToList();
        session.PayerValidationStatus = ArValidationStepStatus.CompletedWithErrors;
        await PauseAsync(session, key => session.PayerNotFoundFileStoragePath = key, ArAnalysisPipelineStage.PayerValidation, PayerStage,
            _fileService.GeneratePayerNotFoundFile(fileRows), ArSessionFileKind.PayerNotFound, cancellationToken);
        return true;
    }

    /// <summary>Rows whose payer is unknown were let through the payer stage and are not checked here.</summary>
    private async Task<bool> CheckPlansAsync(ARAnalysisSession session, IReadOnlyList<ArIntakeRowDto> rows, ArAnalysisMasterData matches, CancellationToken cancellationToken)
    {
        if (session.PlanValidationStatus == ArValidationStepStatus.Passed)
            return false;
        await EnterStageAsync(session, PlanStage, cancellationToken);

        // Only rows with a known payer are counted in this stage's summary.
        var checkedRows = rows.Where(r => matches.Payer(r) != null).ToList();
        var unmatched = checkedRows.Where(r => matches.Plan(r) == null).ToList();
        AddSummary(_context, session, ArAnalysisPipelineStage.PlanValidation, checkedRows.Count, unmatched.Count, checkedRows.Count - unmatched.Count,
            unmatched.Select(r => (Norm(r.PrimaryPayerName), Norm(r.PrimaryPlanName))).Distinct().Count(), CountClaims(checkedRows));
        if (unmatched.Count == 0)
        {
            session.PlanValidationStatus = ArValidationStepStatus.Passed;
            session.PlanNotFoundFileStoragePath = null;
            return false;
        }

        // Rows collapse by normalized payer, plan, plan id and claim, keeping the spelling of the
        // first row.
        var fileRows = unmatched
            .Select(r => new PlanNotFoundRowDto(r.PrimaryPayerName, r.PrimaryPlanName, r.PlanId, r.ClientClaimId.Trim()))
            .DistinctBy(r => (Norm(r.PrimaryPayerName), Norm(r.PlanName), Norm(r.PlanId), Norm(r.ClientClaimId)))
            .ToList();
        session.PlanValidationStatus = ArValidationStepStatus.CompletedWithErrors;
        await PauseAsync(session, key => session.PlanNotFoundFileStoragePath = key, ArAnalysisPipelineStage.PlanValidation, PlanStage,
            _fileService.GeneratePlanNotFoundFile(fileRows), ArSessionFileKind.PlanNotFound, cancellationToken);
        return true;
    }

    /// <summary>
    /// Each (rendering provider, payer, plan) of the rows with a known plan that asks for provider
    /// participation needs an active participation covering the date of service, or an IN/OON
    /// the user gave in the uploaded file or by skipping.
    /// </summary>
    private async Task<bool> CheckProviderParticipationAsync(ARAnalysisSession session, IReadOnlyList<ArIntakeRowDto> rows, ArAnalysisMasterData matches, CancellationToken cancellationToken)
    {
        if (session.ProviderParticipationValidationStatus == ArValidationStepStatus.Passed)
            return false;
        await EnterStageAsync(session, ProviderParticipationStage, cancellationToken);

        // Holds the IN/OON answers from earlier runs under keys built like ComboKey, compared
        // ignoring case.
        var map = ReadMap(session.ProviderParticipationStatusMapJson);
        // Answers filled into the stored pending file are merged before the check. The map is
        // rewritten only when an answer is new or changed.
        if (await ReadResolutionsAsync(session.ProviderParticipationNotFoundFileStoragePath, _fileService.ParseRenderingProviderParticipationResolveRows, map, cancellationToken))
            session.ProviderParticipationStatusMapJson = JsonSerializer.Serialize(map);

        // Rows with an unknown plan, or with a plan that does not require provider participation,
        // are neither checked nor counted.
        var checkedRows = rows.Where(r => matches.Plan(r) is { ProviderParticipationApplicable: true }).ToList();
        // A row passes with a covering participation in the master data or with any IN/OON answer
        // for its provider, payer and plan. The answer is not checked against the date of service.
        var unmatched = checkedRows
            .Where(r => !matches.HasProviderParticipation(r) && !map.ContainsKey(ComboKey(r.RenderingProviderName, r)))
            .ToList();
        // Unmatched rows collapse into one pending row per provider, payer and plan, and that
        // number is also the not-found count.
        var combos = PendingCombos(unmatched, r => r.RenderingProviderName, matches);
        AddSummary(_context, session, ArAnalysisPipelineStage.ProviderParticipationValidation, checkedRows.Count, unmatched.Count,
            checkedRows.Count - unmatched.Count, combos.Count, CountClaims(checkedRows));
        // Combos is empty exactly when no row is unmatched.
        if (combos.Count == 0)
        {
            session.ProviderParticipationValidationStatus = ArValidationStepStatus.Passed;
            session.ProviderParticipationNotFoundFileStoragePath = null;
            return false;
        }

        // The status stays CompletedWithErrors until a later run finds no pending combos.
        session.ProviderParticipationValidationStatus = ArValidationStepStatus.CompletedWithErrors;
        await PauseAsync(session, key => session.ProviderParticipationNotFoundFileStoragePath = key, ArAnalysisPipelineStage.ProviderParticipationValidation,
            ProviderParticipationStage,
            _fileService.GenerateRenderingProviderParticipationPendingFile(combos
                .Select(c => new RenderingProviderParticipationPendingRowDto(c.Name, c.Payer, c.Plan, c.PlanState, c.PlanIdPrefix, c.PlanType, c.DosRange))
                .ToList()),
            ArSessionFileKind.RenderingProvPartNotFound, cancellationToken);
        return true;
    }

    /// <summary>
    /// As the provider stage, for the rows whose location is one of the organization's facilities;
    /// rows at no known facility have no facility participation to check.
    /// </summary>
    private async Task<bool> CheckFacilityParticipationAsync(ARAnalysisSession session, IReadOnlyList<ArIntakeRowDto> rows, ArAnalysisMasterData matches, CancellationToken cancellationToken)
    {
        if (session.FacilityParticipationValidationStatus == ArValidationStepStatus.Passed)
            return false;
        await EnterStageAsync(session, FacilityParticipationStage, cancellationToken);

        // Facility answers live in a map of their own, so a provider and a facility with the same
        // name, payer and plan never share an answer.
        var map = ReadMap(session.FacilityParticipationStatusMapJson);
        if (await ReadResolutionsAsync(session.FacilityParticipationNotFoundFileStoragePath, _fileService.ParseFacilityParticipationResolveRows, map, cancellationToken))
            session.FacilityParticipationStatusMapJson = JsonSerializer.Serialize(map);

        // A row is checked only when its plan is known and its location name matches a facility,
        // whether or not that facility has participations.
        var checkedRows = rows.Where(r => matches.Plan(r) != null && matches.IsFacility(r.LocationName)).ToList();
        var unmatched = checkedRows
            .Where(r => !matches.HasFacilityParticipation(r) && !map.ContainsKey(ComboKey(r.LocationName, r)))
            .ToList();
        var combos = PendingCombos(unmatched, r => r.LocationName, matches);
        AddSummary(_context, session, ArAnalysisPipelineStage.FacilityParticipationValidation, checkedRows.Count, unmatched.Count,
            checkedRows.Count - unmatched.Count, combos.Count, CountClaims(checkedRows));
        if (combos.Count == 0)
        {
            session.FacilityParticipationValidationStatus = ArValidationStepStatus.Passed;
            session.FacilityParticipationNotFoundFileStoragePath = null;
            return false;
        }

        session.FacilityParticipationValidationStatus = ArValidationStepStatus.CompletedWithErrors;
        await PauseAsync(session, key => session.FacilityParticipationNotFoundFileStoragePath = key, ArAnalysisPipelineStage.FacilityParticipationValidation,
            FacilityParticipationStage,
            _fileService.GenerateFacilityParticipationPendingFile(combos
                .Select(c => new FacilityParticipationPendingRowDto(c.Name, c.Payer, c.Plan, c.PlanState, c.PlanIdPrefix, c.PlanType, c.DosRange))
                .ToList()),
            ArSessionFileKind.FacilityParticipationNotFound, cancellationToken);
        return true;
    }

    /// <summary>
    /// Every field is text ready for the pending file; a missing plan state or prefix becomes an
    /// empty string.
    /// </summary>
    private sealed record PendingCombo(string Name, string Payer, string Plan, string PlanState, string PlanIdPrefix, string PlanType, string DosRange);

    /// <summary>The rows by (provider or facility, payer, plan), with the plan's details and the span of their dates of service.</summary>
    private static List<PendingCombo> PendingCombos(IEnumerable<ArIntakeRowDto> rows, Func<ArIntakeRowDto, string> name, ArAnalysisMasterData matches)
        => rows
            .GroupBy(r => ComboKey(name(r), r))
            .Select(g =>
            {
                var first = g.First();
                // Cannot be null here. Every row had a known plan in its stage, and rows in one
                // group share normalized payer and plan names, so they share the plan as well.
                var plan = matches.Plan(first)!;
                // Dates that fail to parse are dropped from the range rather than failing the
                // group.
                var dates = g.Select(r => ParseDate(r.DateOfService)).OfType<DateTime>().OrderBy(d => d).ToList();
                // With no parseable dates the range is empty, and when all dates are equal one
                // date shows alone. Otherwise the earliest and latest are joined, each as
                // MM/dd/yyyy.
                var dosRange = dates.Count == 0 ? string.Empty
                    : dates[0] == dates[^1] ? Format(dates[0])
                    : $"{Format(dates[0])} - {Format(dates[^1])}";
                // The name, payer and plan are written as the group's first row spells them.
                return new PendingCombo(name(first), first.PrimaryPayerName, first.PrimaryPlanName,
                    plan.State ?? string.Empty, plan.PlanIdPrefix ?? string.Empty, plan.PlanType, dosRange);
            })
            .ToList();

    /// <summary>Folds the IN/OON the user filled in the stored participation file into the map; true when the map changed.</summary>
    private async Task<bool> ReadResolutionsAsync(
        string? path,
        Func<Stream, IReadOnlyList<(string Name, string Payer, string Plan, string Status)>> parse,
        Dictionary<string, string> map,
        CancellationToken cancellationToken)
    {
        // No stored file, or a path whose file cannot be opened, leaves the map unchanged.
        if (string.IsNullOrEmpty(path))
            return false;
        await using var stream = await _fileStorage.OpenReadAsync(path, cancellationToken);
        if (stream == null)
            return false;
        using var content = new MemoryStream();
        await stream.CopyToAsync(content, cancellationToken);
        content.Position = 0;

        var changed = false;
        foreach (var (name, payer, plan, status) in parse(content))
        {
            // Values are trimmed and uppercased, so " oon " counts as OON; blanks and any other
            // text leave the combo pending.
            var value = status.Trim().ToUpperInvariant();
            if (value is not ("IN" or "OON"))
                continue;
            // Built to match ComboKey, so an answer clears exactly the rows of its provider or
            // facility, payer and plan.
            var key = $"{Norm(name)}|{Norm(payer)}|{Norm(plan)}";
            if (!map.TryGetValue(key, out var old) || old != value)
            {
                map[key] = value;
                changed = true;
            }
        }
        return changed;
    }

    /// <summary>Stores the stage's file under the session's path for it, marks the session waiting for the user at that stage and saves.</summary>
    private async Task PauseAsync(
        ARAnalysisSession session,
        Action<string> setPath,
        ArAnalysisPipelineStage stage,
        string stageName,
        ArAnalysisFileResponse file,
        ArSessionFileKind fileKind,
        CancellationToken cancellationToken)
    {
        // Files go under a folder per session. A failed upload throws and ends the run, and the
        // background resumer then marks the session Failed.
        var upload = await _fileStorage.UploadAsync(file.Content, file.FileName, file.ContentType, $"ARAnalysis/{session.Id}", cancellationToken);
        if (!upload.Success || string.IsNullOrEmpty(upload.Key))
            throw new InvalidOperationException($"The {stageName} file could not be stored.");
        setPath(upload.Key);

        // A new file waits to be read, so an earlier acknowledgment of the stage no longer holds.
        StageAcknowledgmentHelper.Unacknowledge(session, stage);
        // Only claim-integrity conflicts put the session in ConflictResolution; every validation
        // stage leaves it EnrichmentPending.
        session.SessionStatus = stage == ArAnalysisPipelineStage.ClaimIntegrity
            ? ArAnalysisSessionStatus.ConflictResolution
            : ArAnalysisSessionStatus.EnrichmentPending;
        session.CurrentStage = stageName;
        await _eventLogger.LogAsync(session.Id, ArSessionEventType.FileArtifactGenerated, stage.ToString(), file.FileName, upload.Key, fileKind,
            cancellationToken: cancellationToken);
        // One save persists the new path, the statuses and any summaries added during this run.
        await _context.SaveChangesAsync(cancellationToken);
        await _notifier.NotifyStageChangedAsync(session.Id, stageName, ArValidationStepStatus.CompletedWithErrors.ToString(), "Waiting for the user.", cancellationToken);
    }

    /// <summary>
    /// Only adds the row to the context, and the next SaveChanges writes it. Every call adds a new
    /// row, so reruns append summaries rather than replace them.
    /// </summary>
    internal static void AddSummary(IApplicationDbContext context, ARAnalysisSession session, ArAnalysisPipelineStage stage, int rowsAnalyzed,
        int rowsFlagged, int rowsFinalized, int? itemsNotFound, int itemsProcessed)
    {
        context.ARAnalysisStageSummaries.Add(new ARAnalysisStageSummary
        {
            Id = Guid.NewGuid(),
            ARAnalysisSessionId = session.Id,
            Stage = stage,
            RowsAnalyzed = rowsAnalyzed,
            RowsFlagged = rowsFlagged,
            RowsFinalized = rowsFinalized,
            ItemsNotFound = itemsNotFound,
            ItemsProcessed = itemsProcessed
        });
    }

    /// <summary>
    /// Example: "A1", " a1" and "B2" count as two claims.
    /// </summary>
    private static int CountClaims(IEnumerable<ArIntakeRowDto> rows)
        => rows.Select(r => r.ClientClaimId.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).Count();

    /// <summary>The key of the skip handlers' participation maps: provider or facility, payer and plan, trimmed and lowercased.</summary>
    private static string ComboKey(string name, ArIntakeRowDto row) => $"{Norm(name)}|{Norm(row.PrimaryPayerName)}|{Norm(row.PrimaryPlanName)}";

    private static Dictionary<string, string> ReadMap(string? json)
    {
        // Keys compare ignoring case; of two stored keys that differ only in case, the first one
        // read is kept.
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (key, value) in ReadJson<Dictionary<string, string>>(json) ?? [])
            map.TryAdd(key, value);
        return map;
    }

    /// <summary>
    /// Blank or malformed JSON gives null instead of throwing, and callers treat that as empty.
    /// </summary>
    private static T? ReadJson<T>(string? json) where T : class
    {
        if (string.IsNullOrWhiteSpace(json))
            return null;
        try
        {
            return JsonSerializer.Deserialize<T>(json);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Null becomes an empty string, so callers never test for null.
    /// </summary>
    internal static string Norm(string? value) => (value ?? string.Empty).Trim().ToLowerInvariant();

    /// <summary>
    /// Null, blank or unmatched text gives null rather than throwing.
    /// </summary>
    internal static DateTime? ParseDate(string? text)
        => DateTime.TryParseExact(text?.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : null;

    private static string Format(DateTime date) => date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
}
