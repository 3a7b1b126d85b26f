using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// One claim of a session as the value stage left it: intake totals, its categorization, expected
/// reimbursement (MER), underpayment, priority tier and contingency fee.
/// </summary>
public class ArAnalysisClaimDetail : BaseAuditableEntity
{
    public Guid ArAnalysisSessionId { get; set; }
    public Guid OrganizationId { get; set; }
    /// <summary>The intake row of the claim's first line.</summary>
    public int SourceRowIndex { get; set; }
    public string ClientClaimId { get; set; } = string.Empty;
    public string DateOfService { get; set; } = string.Empty;
    /// <summary>The name of the organization's payer the claim matched, else the intake's primary payer name.</summary>
    public string PayerName { get; set; } = string.Empty;
    public string PlanName { get; set; } = string.Empty;
    public string RenderingProviderName { get; set; } = string.Empty;
    public int ServiceLineCount { get; set; }

    public decimal TotalBilledAmount { get; set; }
    public decimal TotalInsurancePayment { get; set; }
    public decimal? TotalAllowedAmount { get; set; }
    public decimal? TotalAdjustmentAmount { get; set; }
    public decimal? TotalInsuranceWriteOff { get; set; }
    public decimal? TotalInsuranceBalanceAmount { get; set; }
    public decimal? TotalPatientResponsibility { get; set; }

    public string PayerEntityType { get; set; } = string.Empty;
    public string PlanCategory { get; set; } = string.Empty;
    public string? CommercialSubCategory { get; set; }
    public string ServiceType { get; set; } = string.Empty;

    public bool IsMerApplicable { get; set; }
    public decimal ClaimMerFs { get; set; }
    public decimal ClaimMerAllowed { get; set; }
    public decimal? ClaimMerOonAdjusted { get; set; }
    public decimal ClaimUnderpayment { get; set; }
    public bool IsUnderbilled { get; set; }
    public decimal UnderbilledAmount { get; set; }
    public NoPayDenialCategory NoPayDenialCategory { get; set; }
    public string PriorityTier { get; set; } = string.Empty;
    public decimal ContingencyFeePct { get; set; }
    public decimal ContingencyFeeAmount { get; set; }

    public ICollection<ArAnalysisClaimLineDetail> LineDetails { get; set; } = new List<ArAnalysisClaimLineDetail>();
}
