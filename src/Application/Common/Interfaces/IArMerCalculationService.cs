using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.Common.Interfaces;

public interface IArMerCalculationService
{
    /// <summary>
    /// Calculates MER and underpayment for a full claim input; the overload below works from CPT
    /// lines and context alone.
    /// </summary>
    Task<ArMerClaimResult> CalculateMerAndUnderpaymentAsync(ArMerClaimInput input, CancellationToken cancellationToken = default);

    /// <summary>
    /// Calculate MER, underpayment, and priority tier for one claim from its CPT lines only (AllowedAmount, ChargeAmount, BilledUnits, NceAmpercentage, NceUnitsofServiceUnits, AsampercentageAvailableQuanity, Asample338BPriorYearSalesUnitsUnits).
    /// MER = sum over CPT lines; underpayment = MER − PaidAmount; tier from thresholds (URGENT 100–250, HIGH 250–1000, MEDIUM 1000–10000, LOW &lt;=100 or &gt;=10000). Date fields (DateOfServiceRange) are not required for outputs when lines carry context.
    /// </summary>
    Task<ArMerClaimResult> CalculateMerForClaimAsync(
        IReadOnlyList<ArMerCptLineInput> cptLines,
        ArMerClaimContext context,
        CancellationToken ct = default);
}
