using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// Places a claim's underpayment in a tier of the given thresholds, or of the defaults (URGENT
/// 100–250, HIGH 250–1000, MEDIUM 1000–10000, LOW &lt;=100 or &gt;=10000) when none are given. Each
/// band takes its upper bound, except that LOW takes the amount at its second band's lower bound.
/// </summary>
public class ArPriorityTierService : IArPriorityTierService
{
    public const string Urgent = "URGENT";
    public const string High = "HIGH";
    public const string Medium = "MEDIUM";
    public const string Low = "LOW";

    /// <summary>The tiers from most to least pressing.</summary>
    public static readonly IReadOnlyList<string> Tiers = [Urgent, High, Medium, Low];

    public ArPriorityTierResult GetPriorityTier(decimal claimUnderpaymentAmount, ArPriorityTierThresholds? thresholds = null)
    {
        var t = thresholds ?? ArPriorityTierThresholds.Default;
        if (claimUnderpaymentAmount <= t.UrgentFrom)
            return new ArPriorityTierResult(Low, 0m, t.UrgentFrom);
        if (claimUnderpaymentAmount <= t.HighFrom)
            return new ArPriorityTierResult(Urgent, t.UrgentFrom, t.HighFrom);
        if (claimUnderpaymentAmount <= t.MediumFrom)
            return new ArPriorityTierResult(High, t.HighFrom, t.MediumFrom);
        if (claimUnderpaymentAmount < t.LowFrom)
            return new ArPriorityTierResult(Medium, t.MediumFrom, t.LowFrom);
        return new ArPriorityTierResult(Low, t.LowFrom, 0m);
    }
}
