namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Record equality compares LineResults by list reference, not by contents, so two results with
/// equal lines can still be unequal. SkipReason is set, and every amount zero, for a claim the
/// calculation could not price.
/// </summary>
public record ArMerClaimResult(
    decimal ClaimMerFs,
    decimal ClaimMerAllowed,
    decimal? ClaimMerOonPlanBenefitsAdjusted,
    decimal ClaimUnderpayment,
    IReadOnlyList<ArMerCptLineResult> LineResults,
    bool IsUnderbilled,
    decimal UnderbilledAmount,
    string? SkipReason = null);

/// <summary>
/// Fee schedule code and percentile amounts default to null, so a line can be built from its first
/// seven values alone.
/// </summary>
public record ArMerCptLineResult(
    string CptHcpcs,
    decimal CptMerFs,
    decimal CptMerAllowed,
    decimal? CptMerOonPlanBenefitsAdjusted,
    decimal CptUnderpaymentFs,
    decimal CptUnderpaymentAllowed,
    decimal? CptUnderpaymentOon,
    string? FeeScheduleCode = null,
    decimal? CptMerFs50th = null,
    decimal? CptMerFs60th = null,
    decimal? CptMerFs70th = null,
    decimal? CptMerFs75th = null,
    decimal? CptMerFs80th = null,
    decimal? CptMerFs85th = null,
    decimal? CptMerFs90th = null,
    decimal? CptMerFs95th = null);
