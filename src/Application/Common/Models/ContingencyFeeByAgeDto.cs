namespace MeldaLix.Application.Common.Models;

/// <summary>
/// The recovery service fee of one claim-age band.
/// </summary>
public record ContingencyFeeByAgeDto(
    string AgeTier,
    int ClaimCount,
    decimal UnderpaymentAmount,
    decimal FeePct,
    decimal MaxFeeAmount,
    decimal AdjustedFeeAmount);
