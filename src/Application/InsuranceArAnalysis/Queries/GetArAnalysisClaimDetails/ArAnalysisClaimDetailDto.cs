using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisClaimDetails;

/// <summary>
/// DTO for an individual claim of an AR analysis session.
/// </summary>
public record ArAnalysisClaimDetailDto(
    Guid Id,
    string ClientClaimId,
    string DateOfService,
    string PayerName,
    string PlanName,
    string RenderingProviderName,
    int ServiceLineCount,
    decimal TotalBilledAmount,
    decimal TotalInsurancePayment,
    decimal? TotalAllowedAmount,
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
    IReadOnlyList<ArAnalysisClaimLineDetailDto> LineDetails);
