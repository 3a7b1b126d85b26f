/*
 * Resolves which fee schedule applies, then prices one CPT/HCPCS code under it.
 */
namespace MeldaLix.Application.Common.Interfaces;

public interface IFeeScheduleSelectionService {
    Task<FeeScheduleSelectionResult> ResolveFeeScheduleAsync(
        FeeScheduleSelectionRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// The cancellation token comes before ruleMultiplierPctOverride, so setting the override needs
    /// a named argument or an explicit token.
    /// </summary>
    Task<CptFeeResult> GetCptFeeAsync(
        Guid feeScheduleId, string cptHcpcs, string? modifier, string? zip, decimal? units, CancellationToken cancellationToken = default,
        decimal? ruleMultiplierPctOverride = null);
}
