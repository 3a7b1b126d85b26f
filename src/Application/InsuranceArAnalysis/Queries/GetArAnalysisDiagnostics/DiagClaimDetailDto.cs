/*
 * Carries one claim's identifiers, payer and plan classification, summed amounts, MER and
 * underpayment figures, contingency fee values and its service lines as an immutable positional
 * record; the enums import supplies NoPayDenialCategory.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisDiagnostics;

/// <summary>
/// Allowed, adjustment, write-off, balance and patient totals and ClaimMerOonAdjusted are nullable,
/// so readers must handle absent values; the other decimals always hold a value.
/// </summary>
public record DiagClaimDetailDto(
    string ClientClaimId,
    string DateOfService,
    string PayerName,
    string PlanName,
    string RenderingProviderName,
    int ServiceLineCount,
    decimal TotalBilledAmount,
    decimal TotalInsurancePayment,
    decimal? TotalAllowedAmount,
    decimal? TotalAdjustmentAmount,
    decimal? TotalInsuranceWriteOff,
    decimal? TotalInsuranceBalanceAmount,
    decimal? TotalPatientResponsibility,
    string PayerEntityType,
    string PlanCategory,
    string? CommercialSubCategory,
    string ServiceType,
    bool IsMerApplicable,
    decimal ClaimMerFs,
    decimal ClaimMerAllowed,
    decimal? ClaimMerOonAdjusted,
    decimal ClaimUnderpayment,
    bool IsUnderbilled,
    decimal UnderbilledAmount,
    NoPayDenialCategory NoPayDenialCategory,
    string PriorityTier,
    decimal ContingencyFeePct,
    decimal ContingencyFeeAmount,
    IReadOnlyList<DiagLineDetailDto> Lines);
