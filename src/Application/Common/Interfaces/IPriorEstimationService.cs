namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Prior-A/R-estimation summary as seen by the worklist client, including
/// the tier breakdown.
/// </summary>
public record PriorEstimationDto(
    DateTimeOffset EstimatedAt,
    decimal? HistoricalCollectionRatePct,
    decimal ClientMaxRecovery,
    decimal ClientAdjustedRecovery,
    decimal CompanyMaxServiceRevenue,
    decimal CompanyAdjustedServiceRevenue,
    IReadOnlyList<PriorEstimationTierDto> Tiers);

/// <summary>
/// One fee tier for one age band, running from FromMonths to ToMonths. ToMonths is nullable, so
/// code that reads a tier must handle a band with no upper month, while FromMonths is always set.
/// </summary>
public record PriorEstimationTierDto(string Label, int FromMonths, int? ToMonths, decimal FeePct);

/// <summary>
/// Aggregate claim and line counts and claim amounts by no-pay/denial status.
/// </summary>
public record NoPayDenialSummaryDto(
    int UnpaidClaimCount,
    int DeniedAdjustedOffClaimCount,
    int DeniedPRClaimCount,
    int DeniedWriteOffClaimCount,
    int FinalizedClaimCount,
    int PartiallyPaidClaimCount,
    int MixedClaimCount,
    int UnpaidLineCount,
    int DeniedAdjustedOffLineCount,
    int DeniedPRLineCount,
    int DeniedWriteOffLineCount,
    int FinalizedLineCount,
    int PartiallyPaidLineCount,
    decimal UnpaidClaimAmount = 0m,
    decimal DeniedAdjustedOffClaimAmount = 0m,
    decimal DeniedPRClaimAmount = 0m,
    decimal DeniedWriteOffClaimAmount = 0m,
    decimal MixedClaimAmount = 0m);
