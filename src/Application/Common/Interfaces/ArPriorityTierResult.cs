namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// The tier an underpayment falls in and the bounds of that tier's band; 0 stands for an open end
/// (no lower bound below LOW's first band, no upper bound above LOW's second).
/// </summary>
public record ArPriorityTierResult(string Tier, decimal LowerBound, decimal UpperBound);
