using MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisClaimDetails;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DryRunArAnalysis;

/// <summary>
/// The figures a pipeline run would store for the session: its totals and its claims in the shape
/// the claim details query returns them (with empty ids), and what stands in the way of pricing.
/// </summary>
public record DryRunArAnalysisResult(
    Guid SessionId,
    int ClaimCount,
    int SkippedClaimCount,
    decimal TotalBilledAmount,
    decimal TotalInsurancePayment,
    decimal TotalMerFs,
    decimal TotalMerAllowed,
    decimal TotalUnderpayment,
    int UnderbilledClaimCount,
    decimal TotalUnderbilledAmount,
    IReadOnlyList<ArAnalysisClaimDetailDto> Claims,
    IReadOnlyList<DryRunIssue> Issues);
