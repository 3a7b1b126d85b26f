using System.Text.Json;
using MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisDiagnostics;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// The claims of a session as the value calculation priced them (not yet saved), the claims it
/// skipped, and the contingency fee per tier of the recovery fee schedule; with the session totals
/// drawn from them.
/// </summary>
public record ArValueCalculation(
    IReadOnlyList<ArAnalysisClaimDetail> Claims,
    IReadOnlyList<ArMerSkipLog> SkipLogs,
    IReadOnlyList<ContingencyEntry> ContingencyFeeSchedule)
{
    public decimal TotalUnderpayment => Claims.Sum(c => c.ClaimUnderpayment);

    public int UnderbilledClaimCount => Claims.Count(c => c.IsUnderbilled);

    public decimal TotalUnderbilledAmount => Claims.Sum(c => c.UnderbilledAmount);

    /// <summary>Underpayment per priority tier, every tier listed.</summary>
    public IReadOnlyList<PriorityEntry> UnderpaymentByPriority =>
        ArPriorityTierService.Tiers
            .Select(tier => new PriorityEntry(tier, Claims.Where(c => c.PriorityTier == tier).Sum(c => c.ClaimUnderpayment)))
            .ToList();

    /// <summary>Claim counts by payer entity type (layer 1), plan category (layer 2) and commercial sub-category (layer 3).</summary>
    public IReadOnlyList<CategoryBreakdownEntry> ClaimCategoryBreakdown =>
        Claims.GroupBy(c => c.PayerEntityType).Select(g => new CategoryBreakdownEntry(g.Key, g.Count(), 1))
            .Concat(Claims.GroupBy(c => c.PlanCategory).Select(g => new CategoryBreakdownEntry(g.Key, g.Count(), 2)))
            .Concat(Claims.Where(c => c.CommercialSubCategory != null).GroupBy(c => c.CommercialSubCategory!)
                .Select(g => new CategoryBreakdownEntry(g.Key, g.Count(), 3)))
            .ToList();

    public static string Json<T>(T value) => JsonSerializer.Serialize(value);
}
