namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Lower bounds of the priority tiers: URGENT above UrgentFrom up to HighFrom, HIGH above HighFrom
/// up to MediumFrom, MEDIUM above MediumFrom and below LowFrom; LOW at or below UrgentFrom and at or
/// above LowFrom.
/// </summary>
public record ArPriorityTierThresholds(decimal UrgentFrom, decimal HighFrom, decimal MediumFrom, decimal LowFrom)
{
    /// <summary>URGENT 100–250, HIGH 250–1000, MEDIUM 1000–10000, LOW &lt;=100 or &gt;=10000.</summary>
    public static ArPriorityTierThresholds Default { get; } = new(100m, 250m, 1000m, 10000m);
}
