/*
 * Declares immutable records for report summaries: a patient AR summary that nests a list of
 * balance-priority buckets, plus separate aging-bucket and claim-category rows.
 */
namespace MeldaLix.Application.Common.Interfaces;

public record PatientArSummaryDto(
    decimal TotalPatientResponsibility,
    decimal TotalPatientPaid,
    decimal TotalOpenPatientBalance,
    decimal TotalPatientWriteOff,
    decimal TotalPaidToMember,
    int PtmClaimCount,
    decimal? PatientCollectionRatio,
    decimal? PatientOutstandingRatio,
    decimal? PatientWriteOffRatio,
    IReadOnlyList<PatientBalancePriorityBucketDto> BalancePriorityDistribution);

/// <summary>
/// Row type for the BalancePriorityDistribution list in PatientArSummaryDto.
/// </summary>
public record PatientBalancePriorityBucketDto(
    string Tier,
    int ClaimCount,
    decimal OpenBalanceAmount,
    decimal PortfolioPercent);

public record ArAgingBucketDto(
    string AgeTier,
    int ClaimCount,
    decimal BilledAmount,
    decimal UnderpaymentAmount,
    decimal MaxRecoveryAmount,
    decimal AdjustedRecoveryAmount);

/// <summary>
/// Only Category and Count are required; omitted arguments give Layer 3 and zero for the three
/// amounts.
/// </summary>
public record ClaimCategoryBreakdownDto(
    string Category,
    int Count,
    int Layer = 3,
    decimal BilledAmount = 0m,
    decimal UnderpaymentAmount = 0m,
    decimal PctOfPortfolio = 0m);
