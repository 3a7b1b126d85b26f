/*
 * Carries one session's data as plain get/set properties with no logic of its own, so any
 * consistency between them rests on the code that sets them, such as a step status that matches
 * its counts. Text fields default to empty. Step statuses, counts, file paths and amounts are
 * nullable and start as null, so a value never set can be told apart from a zero. Lists, maps,
 * breakdowns and fee tables are kept as JSON text rather than as child rows, so only the code that
 * writes and reads that text fixes its shape.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// One AR analysis of an organization: the intake file, the state of each pipeline step, the
/// stored issue files and the totals the pipeline works out.
/// </summary>
public class ARAnalysisSession : BaseAuditableEntity
{
    /// <summary>
    /// Only the key value of the owning organization; this type declares no navigation property for
    /// it.
    /// </summary>
    public Guid OrganizationId { get; set; }
    public string SessionName { get; set; } = string.Empty;
    public string PracticeName { get; set; } = string.Empty;
    public Guid UploadedByUserId { get; set; }
    public DateTimeOffset UploadedAt { get; set; }
    public ArSourceType SourceType { get; set; }
    public ArAnalysisSessionStatus SessionStatus { get; set; }
    /// <summary>
    /// Free text rather than an enum, so this type checks no stage name stored here.
    /// </summary>
    public string? CurrentStage { get; set; }
    public string? ClientEntityName { get; set; }

    public string? IntakeFileName { get; set; }
    public string? IntakeFileStoragePath { get; set; }
    /// <summary>
    /// JSON text held as a plain string; nothing here parses or validates it.
    /// </summary>
    public string? PmSourceFilesJson { get; set; }

    /// <summary>
    /// Nullable counts: null means no count was recorded, which is not the same as a count of zero.
    /// </summary>
    public int? TotalRowCount { get; set; }
    public int? ColumnValidatedCount { get; set; }
    public int? ColumnErrorCount { get; set; }
    public int? RowValidatedCount { get; set; }
    public int? RowErrorCount { get; set; }
    public int? ClaimsPassedCount { get; set; }
    public int? ConflictsDetectedCount { get; set; }

    /// <summary>
    /// One nullable status per pipeline step; null marks a step that has no status recorded.
    /// </summary>
    public ArValidationStepStatus? PayerValidationStatus { get; set; }
    public ArValidationStepStatus? PlanValidationStatus { get; set; }
    public ArValidationStepStatus? ProviderParticipationValidationStatus { get; set; }
    public ArValidationStepStatus? FacilityParticipationValidationStatus { get; set; }
    public ArValidationStepStatus? CategorizationStatus { get; set; }
    public ArValidationStepStatus? ValueCalculationStatus { get; set; }
    public ArValidationStepStatus? UnderpaymentStatus { get; set; }
    public ArValidationStepStatus? RecoveryCalculationStatus { get; set; }
    /// <summary>Pipeline stages the user has acknowledged, as a JSON array of stage names.</summary>
    public string? AcknowledgedStagesJson { get; set; }

    /// <summary>
    /// Storage locations of files produced per validation outcome; each is nullable and independent
    /// of the others.
    /// </summary>
    public string? DataValidationErrorsFileStoragePath { get; set; }
    public string? ConflictFileStoragePath { get; set; }
    public string? PayerNotFoundFileStoragePath { get; set; }
    public string? PlanNotFoundFileStoragePath { get; set; }
    public string? ProviderParticipationNotFoundFileStoragePath { get; set; }
    public string? FacilityParticipationNotFoundFileStoragePath { get; set; }
    public string? CustomFeeScheduleName { get; set; }
    public string? CustomFeeScheduleStoragePath { get; set; }

    /// <summary>
    /// Claim id lists and status maps are JSON strings, so adding or removing a claim means
    /// rewriting the whole text.
    /// </summary>
    public string? ExcludedClaimIdsJson { get; set; }
    public string? ConflictingClaimIdsJson { get; set; }
    public string? ProviderParticipationStatusMapJson { get; set; }
    public string? FacilityParticipationStatusMapJson { get; set; }
    public string? ResolutionSummaryJson { get; set; }
    public string? ClaimCategoryBreakdownJson { get; set; }
    public string? UnderpaymentByPriorityJson { get; set; }
    public string? ContingencyFeeScheduleJson { get; set; }
    public string? EstimationContingencyFeesJson { get; set; }

    /// <summary>
    /// Nullable settings chosen for the value calculation; null means none was recorded for the
    /// session.
    /// </summary>
    public FeeScheduleApplicationMode? FsApplicationMode { get; set; }
    public CommercialInStrategy? CommercialInStrategy { get; set; }
    public decimal? CommercialMedicareMultiplierPct { get; set; }
    public decimal? TotalUnderpayment { get; set; }
    public int? UnderbilledClaimCount { get; set; }
    public decimal? TotalUnderbilledAmount { get; set; }
    public decimal? MaxPotentialRecovery { get; set; }
    public decimal? RiskAdjustedRecovery { get; set; }
    public decimal? HistoricalCollectionRatePct { get; set; }
    public decimal? CompanyMaxServiceRevenue { get; set; }
    public decimal? CompanyAdjustedServiceRevenue { get; set; }
    /// <summary>
    /// DateTimeOffset, so the offset it was set with is kept alongside the instant.
    /// </summary>
    public DateTimeOffset? RecoveryEstimatedAt { get; set; }
}
