/*
 * Builds a read-only progress view of one AR analysis session for a status query. It loads the
 * session and gives each of thirteen fixed pipeline steps a status, worked out from the session's
 * counters, its status fields and its per-stage acknowledgment flags. Each step also gets the
 * latest stored stage summary. The handler then walks the ordered step list to pick the current
 * step and the one after it, builds an overall message from the session status, and reads an
 * optional resolution summary. Nothing is written back: a missing session gives NotFound, and
 * malformed JSON columns become null values instead of failing the request.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using Ardalis.Result;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisProcessingStatus;

/// <summary>
/// MediatR handler for the status query. Its only state is the injected database context, so every
/// call reads the session as it stands at that moment.
/// </summary>
public class GetArAnalysisProcessingStatusQueryHandler : IRequestHandler<GetArAnalysisProcessingStatusQuery, Result<ArAnalysisProcessingStatusDto>>
{
    private readonly IApplicationDbContext _context;

    public GetArAnalysisProcessingStatusQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<ArAnalysisProcessingStatusDto>> Handle(GetArAnalysisProcessingStatusQuery request, CancellationToken cancellationToken)
    {
        // The session is looked up by id alone, and every later step reads from this single loaded
        // row. The stage summaries are the only other data fetched.
        var session = await _context.ARAnalysisSessions
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);

        // An unknown session id returns NotFound before any status is derived, so the code below
        // can assume a non-null session.
        if (session == null)
            return Result.NotFound();

        // Only null, whitespace or the exact text "[]" count as having no excluded claims. This
        // flag only affects the payer/plan wording and the enrichment-pending message.
        var hasExcludedClaims = !string.IsNullOrWhiteSpace(session.ExcludedClaimIdsJson) && session.ExcludedClaimIdsJson != "[]";

        // Per-stage acknowledgment flags - indexed by stage once and reused everywhere (overall
        // message + each step's completedAt/auditSummary). Stage-based, claim-independent.
        bool validationsAcked      = StageAcknowledgmentHelper.IsAcknowledged(session, ArAnalysisPipelineStage.ValidationResults);
        bool pmReportsAcked        = StageAcknowledgmentHelper.IsAcknowledged(session, ArAnalysisPipelineStage.PmSourceReports);
        bool claimMatchingAcked    = StageAcknowledgmentHelper.IsAcknowledged(session, ArAnalysisPipelineStage.ClaimMatching);
        bool claimIntegrityAcked   = StageAcknowledgmentHelper.IsAcknowledged(session, ArAnalysisPipelineStage.ClaimIntegrity);
        bool payerValidationAcked  = StageAcknowledgmentHelper.IsAcknowledged(session, ArAnalysisPipelineStage.PayerValidation);
        bool planValidationAcked   = StageAcknowledgmentHelper.IsAcknowledged(session, ArAnalysisPipelineStage.PlanValidation);
        bool providerPartAcked     = StageAcknowledgmentHelper.IsAcknowledged(session, ArAnalysisPipelineStage.ProviderParticipationValidation);
        bool facilityPartAcked     = StageAcknowledgmentHelper.IsAcknowledged(session, ArAnalysisPipelineStage.FacilityParticipationValidation);
        bool categorizationAcked   = StageAcknowledgmentHelper.IsAcknowledged(session, ArAnalysisPipelineStage.ClaimCategorization);
        bool valueCalcAcked        = StageAcknowledgmentHelper.IsAcknowledged(session, ArAnalysisPipelineStage.ValueCalculation);
        bool underpaymentAcked     = StageAcknowledgmentHelper.IsAcknowledged(session, ArAnalysisPipelineStage.Underpayment);
        bool recoveryAcked         = StageAcknowledgmentHelper.IsAcknowledged(session, ArAnalysisPipelineStage.ContingencyRecovery);

        // Any one of three signals marks column validation as failed: the ValidationFailed status,
        // a stored error-file path, or a positive row or column error count. Null counts are read
        // as zero.
        bool uploadErrorFileExists = !string.IsNullOrWhiteSpace(session.DataValidationErrorsFileStoragePath);
        bool hasUploadValidationErrors = (session.RowErrorCount ?? 0) > 0 || (session.ColumnErrorCount ?? 0) > 0;
        var columnValidationHadFailure = session.SessionStatus == ArAnalysisSessionStatus.ValidationFailed
            || uploadErrorFileExists
            || hasUploadValidationErrors;

        // A null ColumnValidatedCount means validation never ran, and that check wins over
        // everything else. Example: ColumnValidatedCount 120 with RowErrorCount 3 gives
        // CompletedWithErrors even if the stage is acknowledged. With no errors, the step is
        // Completed only once acknowledged; otherwise it is NextUp.
        var validationResultsStatus = session.ColumnValidatedCount == null
            ? ArValidationStepStatus.NotStarted
            : columnValidationHadFailure
                ? ArValidationStepStatus.CompletedWithErrors
                : validationsAcked
                    ? ArValidationStepStatus.Completed
                    : ArValidationStepStatus.NextUp;

        // The download-and-re-upload hint is attached to the Validation results step only in the
        // CompletedWithErrors case.
        var uploadErrorsMessage = validationResultsStatus == ArValidationStepStatus.CompletedWithErrors
            ? "Validation found errors. Download DataValidationErrors.xlsx, correct, and re-upload the intake to continue."
            : null;

        var pmReportsUploaded = !string.IsNullOrWhiteSpace(session.PmSourceFilesJson) && session.PmSourceFilesJson != "[]";
        // The PM step stays NotStarted until validation has been acknowledged and at least one
        // source file is recorded. Example: validation acked, files "[{...}]", PM not acked gives
        // NextUp.
        var pmReportsStatus = !validationsAcked || !pmReportsUploaded
            ? ArValidationStepStatus.NotStarted
            : pmReportsAcked
                ? ArValidationStepStatus.Completed
                : ArValidationStepStatus.NextUp;

        // Claim matching is treated as started as soon as ClaimsPassedCount has any value,
        // including zero. After that, only the acknowledgment moves it from NextUp to Completed.
        var claimMatchingStatus = session.ClaimsPassedCount == null
            ? ArValidationStepStatus.NotStarted
            : claimMatchingAcked
                ? ArValidationStepStatus.Completed
                : ArValidationStepStatus.NextUp;

        ArValidationStepStatus claimIntegrityStatus;
        // The ConflictResolution session status takes priority: integrity shows
        // CompletedWithErrors even when ConflictsDetectedCount is still null.
        if (session.SessionStatus == ArAnalysisSessionStatus.ConflictResolution)
            claimIntegrityStatus = ArValidationStepStatus.CompletedWithErrors;
        else if (session.ConflictsDetectedCount == null)
            claimIntegrityStatus = ArValidationStepStatus.NotStarted;
        else if (claimIntegrityAcked)
            claimIntegrityStatus = ArValidationStepStatus.Completed;
        else
            claimIntegrityStatus = ArValidationStepStatus.NextUp;

        // Payer, plan and the later enrichment steps keep the status the pipeline stored, with one
        // exception: an acknowledged NextUp is shown as Completed.
        var payerValidationStatus = ResolveAckedStepStatus(session.PayerValidationStatus, payerValidationAcked);
        var planValidationStatus  = ResolveAckedStepStatus(session.PlanValidationStatus,  planValidationAcked);
        var providerParticipationStatus = ResolveAckedStepStatus(session.ProviderParticipationValidationStatus, providerPartAcked);

        // The unmatched-payer hint appears only when payer validation ended with errors and some
        // claims have already been excluded, meaning a re-run happened on the remaining claims.
        string? payerMessage = payerValidationStatus == ArValidationStepStatus.CompletedWithErrors && hasExcludedClaims
            ? "Some remaining claims still have unmatched payers. Download the updated file to skip or resolve them."
            : null;
        string? planMessage = planValidationStatus == ArValidationStepStatus.CompletedWithErrors && hasExcludedClaims
            ? "Some remaining claims still have unmatched plans. Download the updated file to skip or resolve them."
            : null;

        // Load all stage summaries for this session once, keyed by stage (the latest row per
        // stage if duplicates exist). Used below to populate each CurrentStep's AuditSummary.
        List<ARAnalysisStageSummary> summariesByStage = await _context.ARAnalysisStageSummaries
            .Where(s => s.ARAnalysisSessionId == request.SessionId)
            .GroupBy(s => s.Stage)
            .Select(g => g.OrderByDescending(s => s.CreatedAt).FirstOrDefault()!)
            .ToListAsync(cancellationToken);

        // Local lookup over the summaries already loaded in memory, so the steps below cause no
        // further queries. A stage without a stored row gets a null AuditSummary.
        StepAuditSummary? Summarize(ArAnalysisPipelineStage stage)
        {
            // The null check guards against the FirstOrDefault in the grouped projection yielding
            // null for a group.
            var entry = summariesByStage.FirstOrDefault(s => s != null && s.Stage == stage);
            return entry == null ? null : new StepAuditSummary(entry.RowsAnalyzed, entry.RowsFlagged, entry.RowsCorrected, entry.RowsFinalized, entry.ItemsNotFound, entry.ItemsAdded, entry.ItemsProcessed);
        }

        var pmFileCount = CountPmFiles(session.PmSourceFilesJson);
        // The order of this list is the pipeline order, and the current-step scan below depends on
        // it. Positional arguments are name, status, message, count, acknowledged flag and audit
        // summary.
        var steps = new List<ArAnalysisProcessingStatusStep>
        {
            new("Creating AR Session", session.SessionStatus >= ArAnalysisSessionStatus.IntakeUploaded ? ArValidationStepStatus.Completed : ArValidationStepStatus.NotStarted, null, null, false, null),
            new("Validation results", validationResultsStatus, uploadErrorsMessage, session.TotalRowCount, validationsAcked, Summarize(ArAnalysisPipelineStage.ValidationResults)),
            new("PM Source Reports", pmReportsStatus, pmReportsUploaded ? null : "Upload PM source reports to start analysis.", pmFileCount, pmReportsAcked, Summarize(ArAnalysisPipelineStage.PmSourceReports)),
            new("Claim matching", claimMatchingStatus, null, session.ClaimsPassedCount, claimMatchingAcked, Summarize(ArAnalysisPipelineStage.ClaimMatching)),
            new("Claim integrity (conflicts)", claimIntegrityStatus, null, session.ConflictsDetectedCount, claimIntegrityAcked, Summarize(ArAnalysisPipelineStage.ClaimIntegrity)),
            new("Payer Validation", payerValidationStatus, payerMessage, null, payerValidationAcked, Summarize(ArAnalysisPipelineStage.PayerValidation)),
            new("Plan Validation", planValidationStatus, planMessage, null, planValidationAcked, Summarize(ArAnalysisPipelineStage.PlanValidation)),
            new("Provider Participation Validation", providerParticipationStatus, null, null, providerPartAcked, Summarize(ArAnalysisPipelineStage.ProviderParticipationValidation)),
            new("Facility Participation Validation", ResolveAckedStepStatus(session.FacilityParticipationValidationStatus, facilityPartAcked), null, null, facilityPartAcked, Summarize(ArAnalysisPipelineStage.FacilityParticipationValidation)),
            new("Claim Categorization", ResolveAckedStepStatus(session.CategorizationStatus, categorizationAcked), null, null, categorizationAcked, Summarize(ArAnalysisPipelineStage.ClaimCategorization)),
            new("Value Calculation", ResolveAckedStepStatus(session.ValueCalculationStatus, valueCalcAcked), null, null, valueCalcAcked, Summarize(ArAnalysisPipelineStage.ValueCalculation)),
            new("Underpayment", ResolveAckedStepStatus(session.UnderpaymentStatus, underpaymentAcked), null, null, underpaymentAcked, Summarize(ArAnalysisPipelineStage.Underpayment)),
            new("Contingency Recovery", ResolveAckedStepStatus(session.RecoveryCalculationStatus, recoveryAcked), null, null, recoveryAcked, Summarize(ArAnalysisPipelineStage.ContingencyRecovery)),
        };

        var totalSteps = steps.Count;
        int? currentIndex = null;
        string? currentStepName = null;
        string? nextActivityName = null;

        // Scans in order and stops at the first step that still needs attention. The index and
        // names stay null when every step is Completed, or is CompletedWithErrors outside the two
        // waiting statuses.
        for (int i = 0; i < steps.Count; i++)
        {
            if (steps[i].Status == ArValidationStepStatus.InProgress)
            {
                currentIndex = i;
                currentStepName = steps[i].Name;
                nextActivityName = i + 1 < steps.Count ? steps[i + 1].Name : null;
                break;
            }
            // A step with errors counts as current only while the session is waiting on the user
            // (conflict resolution or enrichment upload). Otherwise the scan passes over it to
            // later steps.
            if (steps[i].Status == ArValidationStepStatus.CompletedWithErrors
                && (session.SessionStatus == ArAnalysisSessionStatus.ConflictResolution
                    || session.SessionStatus == ArAnalysisSessionStatus.EnrichmentPending))
            {
                currentIndex = i;
                currentStepName = steps[i].Name;
                nextActivityName = i + 1 < steps.Count ? steps[i + 1].Name : null;
                break;
            }
            // NotStarted is included, so a fresh session stops at its first unstarted step.
            // Example: a Draft session stops at index 0, "Creating AR Session", and the next
            // activity is "Validation results".
            if (steps[i].Status == ArValidationStepStatus.NextUp
                || steps[i].Status == ArValidationStepStatus.Failed
                || steps[i].Status == ArValidationStepStatus.NotStarted)
            {
                currentIndex = i;
                currentStepName = steps[i].Name;
                nextActivityName = i + 1 < steps.Count ? steps[i + 1].Name : null;
                break;
            }
        }

        // Only treat the analysis pipeline as having run when claim matching, claim integrity,
        // payer/plan validation or categorization has actually started.
        var pipelineHasRun = session.ClaimsPassedCount != null
            || session.ConflictsDetectedCount != null
            || payerValidationStatus != ArValidationStepStatus.NotStarted
            || planValidationStatus != ArValidationStepStatus.NotStarted
            || (session.CategorizationStatus ?? ArValidationStepStatus.NotStarted) != ArValidationStepStatus.NotStarted;
        // pipelineHasRun only changes the Processing message. It separates "analysis just started"
        // from "processing a named step".
        var overallMessage = BuildOverallMessage(session.SessionStatus, session.CurrentStage, currentStepName, pipelineHasRun, hasExcludedClaims);

        ResolutionSummaryDto? resolutionSummary = null;
        // The resolution summary is optional. Blank JSON skips parsing, and malformed JSON leaves
        // it null, so the status response is still returned.
        if (!string.IsNullOrWhiteSpace(session.ResolutionSummaryJson))
        {
            try
            {
                // Case-insensitive property matching lets stored camelCase or PascalCase JSON both
                // map onto the DTO.
                resolutionSummary = JsonSerializer.Deserialize<ResolutionSummaryDto>(session.ResolutionSummaryJson, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            catch
            {
                // ignore malformed JSON
            }
        }

        // The session status is sent as its enum name string. The current index and total step
        // count let a client draw progress, for example step 4 of 13.
        var dto = new ArAnalysisProcessingStatusDto(
            steps,
            session.SessionStatus.ToString(),
            session.CurrentStage,
            overallMessage,
            currentStepName,
            nextActivityName,
            currentIndex,
            totalSteps,
            resolutionSummary
        );

        return Result.Success(dto);
    }

    private static ArValidationStepStatus ResolveFacilityParticipationStepStatus(ARAnalysisSession session)
    {
        var raw = session.FacilityParticipationValidationStatus ?? ArValidationStepStatus.NotStarted;
        if (raw == ArValidationStepStatus.NotStarted && session.SessionStatus == ArAnalysisSessionStatus.Completed)
            return ArValidationStepStatus.Completed;
        return raw;
    }

    private static ArValidationStepStatus ResolveSingleValidationStepStatus(ArValidationStepStatus? status)
    {
        return status ?? ArValidationStepStatus.NotStarted;
    }

    // Once the stage acknowledgment is recorded, a step reported as NextUp is shown as Completed.
    private static ArValidationStepStatus ResolveAckedStepStatus(ArValidationStepStatus? status, bool acked)
    {
        // A null stored status counts as NotStarted. Example: (NextUp, true) gives Completed,
        // (InProgress, true) stays InProgress, and (null, false) gives NotStarted.
        var resolved = status ?? ArValidationStepStatus.NotStarted;
        if (resolved == ArValidationStepStatus.NextUp && acked)
            return ArValidationStepStatus.Completed;
        return resolved;
    }

    /// <summary>
    /// Counts the entries in the PmSourceFilesJson blob. Used to populate the count on the
    /// "PM Source Reports" step.
    /// </summary>
    private static int? CountPmFiles(string? pmSourceFilesJson)
    {
        // Missing or blank JSON gives a null count rather than zero, so the step shows no number.
        if (string.IsNullOrWhiteSpace(pmSourceFilesJson)) return null;
        try
        {
            // Only a top-level JSON array is counted: "[{...},{...}]" gives 2. An object root or
            // unparsable text gives null, and the disposed document frees its pooled buffers.
            using var doc = JsonDocument.Parse(pmSourceFilesJson);
            return doc.RootElement.ValueKind == JsonValueKind.Array
                ? doc.RootElement.GetArrayLength()
                : (int?)null;
        }
        catch
        {
            return null;
        }
    }

    private static string BuildOverallMessage(ArAnalysisSessionStatus sessionStatus, string? currentStage, string? currentStepName, bool pipelineHasRun = false, bool hasExcludedClaims = false)
    {
        // Each session status maps to fixed text, except Processing and EnrichmentPending. For
        // Processing, a CurrentStage of "Resuming" in any letter case wins. Otherwise the message
        // names the current step once the pipeline has run, and describes the pipeline as just
        // started when it has not.
        return sessionStatus switch
        {
            ArAnalysisSessionStatus.Draft => "Session created. Upload intake file to continue.",
            ArAnalysisSessionStatus.IntakeUploaded => "Intake uploaded. Complete validation and upload PM reports, then start analysis.",
            ArAnalysisSessionStatus.ValidationInProgress => "Validating intake data.",
            ArAnalysisSessionStatus.ValidationCompleted => "Validation passed. Upload PM source reports, then start analysis.",
            ArAnalysisSessionStatus.ValidationFailed => "Validation failed. Download DataValidationErrors.xlsx, correct, and re-upload intake.",
            ArAnalysisSessionStatus.PmUploaded => "PM reports uploaded. Start analysis when ready.",
            ArAnalysisSessionStatus.Processing => string.Equals(currentStage, "Resuming", StringComparison.OrdinalIgnoreCase)
                ? "Resuming analysis. Poll this endpoint for progress."
                : pipelineHasRun
                    ? currentStepName != null ? $"Processing: {currentStepName}. Poll this endpoint for progress." : "Processing. Poll this endpoint for progress."
                    : "Analysis started. Pipeline (claim integrity, payer/plan validation, participation, categorization, MER, underpayment, contingency) is running. Poll this endpoint for progress.",
            ArAnalysisSessionStatus.ConflictResolution => "Pending your action: download ClaimIntegrityConflicts.xlsx, correct or exclude, then re-upload.",
            ArAnalysisSessionStatus.EnrichmentPending => BuildEnrichmentPendingMessage(currentStage, hasExcludedClaims),
            ArAnalysisSessionStatus.EnrichmentCompleted => "Enrichment completed. Pipeline continuing.",
            ArAnalysisSessionStatus.Completed => "AR Analysis completed. View the report.",
            ArAnalysisSessionStatus.Failed => "Analysis failed. Check session details.",
            _ => "Unknown status. Poll GET .../status for updates."
        };
    }

    /// <summary>
    /// Message when status is PendingEnrichmentFieldsUpload: we're waiting for the user to upload the not-found file
    /// (payer/plan, participation, etc.). When the pipeline has already re-run with remaining claims, tell the user
    /// they can download and continue while excluded claims are skipped.
    /// </summary>
    private static string BuildEnrichmentPendingMessage(string? currentStage, bool hasExcludedClaims)
    {
        // With a stage name, the message names it; without one, it falls back to generic
        // download-and-re-upload wording.
        var baseMessage = !string.IsNullOrEmpty(currentStage)
            ? $"Pending your action: {currentStage}. Download the file for this step, resolve or exclude, then re-upload."
            : "Pending your action: download the not-found or participation file for this step, resolve or exclude, then re-upload.";
        // The re-validated wording needs both excluded claims and a known stage, because it only
        // makes sense after claims were skipped and the pipeline re-ran.
        if (hasExcludedClaims && !string.IsNullOrEmpty(currentStage))
        {
            // The match is a case-insensitive substring test. For example, "Payer Validation" or
            // "plan validation" trigger it, while "Facility Participation" keeps the base message.
            if (currentStage.Contains("Payer", StringComparison.OrdinalIgnoreCase) || currentStage.Contains("Plan", StringComparison.OrdinalIgnoreCase))
            {
                return "The pipeline ran and re-validated remaining claims. Some still have unmatched payers/plans. Download the updated file for this step to skip or resolve them.";
            }
        }
        return baseMessage;
    }
}
