namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// AR priority tier (URGENT, HIGH, MEDIUM, LOW) based on claim underpayment amount.
/// </summary>
public interface IArPriorityTierService
{
    /// <summary>
    /// Get priority tier from underpayment amount. Returns zeros if thresholds are null and above/below rules are not configured.
    /// </summary>
    ArPriorityTierResult GetPriorityTier(decimal claimUnderpaymentAmount, ArPriorityTierThresholds? thresholds = null);
}
