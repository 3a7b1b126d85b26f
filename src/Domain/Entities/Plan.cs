/*
 * Describes a plan of an organization, optionally under a payer. It records the plan's category,
 * type, product and funding, cost-sharing figures, NSA eligibility, timely filing limits and
 * status. Every cost and day figure is nullable.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

public class Plan : BaseAuditableEntity
{
    /// <summary>Null when the plan is linked to no payer.</summary>
    public Guid? PayerId { get; set; }
    public Payer? Payer { get; set; }
    /// <summary>
    /// Required even when PayerId is null, so a plan always belongs to an organization.
    /// </summary>
    public Guid OrganizationId { get; set; }

    public string PlanName { get; set; } = string.Empty;
    public string? State { get; set; }
    public string? Aliases { get; set; }
    public string? PlanIdPrefix { get; set; }
    public PlanCategory PlanCategory { get; set; }
    public PlanType PlanType { get; set; }
    public PlanProduct PlanProduct { get; set; }
    public PlanFunding PlanFunding { get; set; }
    public bool OonBenefits { get; set; }
    /// <summary>
    /// Nullable amounts and percents; this type does not fix the scale of the Pct fields.
    /// </summary>
    public decimal? TypicalCopay { get; set; }
    public decimal? PlanResponsibilityPct { get; set; }
    public decimal? PatientResponsibilityPct { get; set; }
    public decimal? TypicalDeductible { get; set; }
    public decimal? OopMax { get; set; }
    public bool NsaEligible { get; set; }
    /// <summary>
    /// Nullable next to NsaEligible; nothing in this type ties the two together.
    /// </summary>
    public NsaCategory? NsaCategory { get; set; }
    public bool ProviderParticipationApplicable { get; set; }
    /// <summary>
    /// Timely filing limits are nullable day counts; null means no limit is recorded.
    /// </summary>
    public int? TimelyFilingInitialDays { get; set; }
    public int? TimelyFilingResubmissionDays { get; set; }
    public int? TimelyFilingAppealDays { get; set; }
    /// <summary>
    /// Reuses the PayerStatus enum for the plan's own status.
    /// </summary>
    public PayerStatus Status { get; set; }
    public bool IsUnclassified { get; set; }
}
