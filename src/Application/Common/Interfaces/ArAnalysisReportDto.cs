/*
 * Immutable positional record that bundles the results of a claims analysis: counts, decimal
 * totals for billed, paid and underpaid amounts, breakdown lists and nested summary objects, all
 * set through the constructor except PriorEstimation.
 */
using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Record equality compares the list parameters by reference, not by content, so two reports with
/// equal items in different list instances are unequal.
/// </summary>
public record ArAnalysisReportDto(
    ArAnalysisSummaryDto AnalysisSummary,
    int TotalClaimsAnalyzed,
    decimal TotalUnderpayment,
    decimal RiskAdjustedRecovery,
    IReadOnlyList<ClaimCategoryBreakdownDto> ClaimCategorisationBreakdown,
    IReadOnlyList<UnderpaymentByPriorityDto> UnderpaymentByPriority,
    RecoveryProjectionSummaryDto RecoveryProjectionSummary,
    IReadOnlyList<ContingencyFeeByAgeDto> ContingencyFeeByClaimAge,
    int UnderbilledClaimCount,
    decimal TotalUnderbilledAmount,
    decimal TotalBilledAmount,
    decimal TotalPaidAmount,
    decimal TotalMerFs,
    decimal TotalMerAllowed,
    decimal TotalMerOonAdjusted,
    decimal TotalUnderpaymentFs,
    decimal TotalUnderpaymentAllowed,
    decimal TotalUnderpaymentOon,
    NoPayDenialSummaryDto NoPayDenialSummary,
    PatientArSummaryDto PatientArSummary,
    IReadOnlyList<ArAgingBucketDto> ArAgingBuckets,
    decimal MaxRecoveryServiceRevenue,
    decimal AdjustedRecoveryServiceRevenue,
    ResolutionSummaryDto ResolutionSummary)
{
    /// <summary>
    /// Stays null unless set in an object initializer; it is left out of Deconstruct but still
    /// counts in equality.
    /// </summary>
    public PriorEstimationDto? PriorEstimation { get; init; }
}
