using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// One CPT/HCPCS service line of a claim detail, with its intake amounts and the expected
/// reimbursement and underpayment worked out for it.
/// </summary>
public class ArAnalysisClaimLineDetail : BaseAuditableEntity
{
    public Guid ArAnalysisClaimDetailId { get; set; }
    public int SourceRowIndex { get; set; }
    public string CptHcpcs { get; set; } = string.Empty;
    public string Modifiers { get; set; } = string.Empty;
    public decimal Units { get; set; }
    public decimal BilledAmount { get; set; }
    public decimal PaidAmount { get; set; }
    public decimal? AllowedAmount { get; set; }
    public decimal? PatientResponsibility { get; set; }
    public decimal? AdjustmentAmount { get; set; }
    /// <summary>The schedule the line's fee came from, or null when it was priced from the session's custom lines.</summary>
    public string? FeeScheduleCode { get; set; }
    public decimal CptMerFs { get; set; }
    public decimal CptMerAllowed { get; set; }
    public decimal? CptMerOonAdjusted { get; set; }
    public decimal CptUnderpaymentFs { get; set; }
    public decimal CptUnderpaymentAllowed { get; set; }
    public decimal? CptUnderpaymentOon { get; set; }
    public NoPayDenialCategory NoPayDenialCategory { get; set; }
}
