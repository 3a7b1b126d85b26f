using Ardalis.Result;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.EstimateRecoveryServiceValue;

/// <summary>
/// Estimates the recovery service value of a session; Tiers, when given, are used for this estimate
/// instead of the organization's recovery service fee tiers, which stay as they are.
/// </summary>
public record EstimateRecoveryServiceValueCommand(Guid SessionId, IReadOnlyList<RecoveryFeeTierInput>? Tiers = null)
    : IRequest<Result<RecoveryServiceEstimationResult>>;

/// <summary>
/// Input for one recovery fee tier.
/// </summary>
public record RecoveryFeeTierInput(
    /// <summary>Display label, e.g. "0–6 months", "6–12 months", "1+ years".</summary>
    string Label,
    /// <summary>Lower bound of the age range in months (inclusive).</summary>
    int    FromMonths,
    /// <summary>Upper bound of the age range in months (inclusive). Null = no upper bound (e.g. "1+ years").</summary>
    int?   ToMonths,
    /// <summary>Company's share of recovered underpayment for this tier, as a percentage (0–100).</summary>
    decimal  FeePct
);

/// <summary>Per-tier detail in the recovery estimation.</summary>
public record RecoveryTierBreakdown(
    string  Label,
    int     FromMonths,
    int?    ToMonths,
    decimal FeePct,
    int     ClaimCount,
    decimal Underpayment,
    decimal AdjustedUnderpayment,
    decimal CompanyMaxRevenue,
    decimal CompanyAdjustedRevenue
);

/// <summary>Result of the Recovery Service Value estimation.</summary>
public record RecoveryServiceEstimationResult(
    decimal ClientMaxRecovery,
    decimal ClientAdjustedRecovery,
    decimal CompanyMaxServiceRevenue,
    decimal CompanyAdjustedServiceRevenue,
    decimal CollectionRatioPct,
    IReadOnlyList<RecoveryTierBreakdown> Breakdown
);
