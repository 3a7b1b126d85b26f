namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Evaluates per-CPT no-pay/denial rules before MER selection.
/// </summary>
public interface IArNoPayDenialService
{
    /// <summary>
    /// Runs before MER selection so denied or no-pay CPT lines are known before reimbursement is
    /// chosen.
    /// </summary>
    ArClaimNoPayDenialResult ComputeForClaim(IReadOnlyList<ArCptLineNoPayDenialInput> cptLines);
}
