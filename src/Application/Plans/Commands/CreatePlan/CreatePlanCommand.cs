/*
 * Carries the input for creating a plan as an immutable MediatR request, whose handler answers
 * with a Result holding the new plan's Guid. The handler may replace the category, type, product,
 * funding and out-of-network values, depending on the payer's entity type and the resulting
 * category.
 */
using MediatR;
using Ardalis.Result;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Plans.Commands.CreatePlan;

public record CreatePlanCommand : IRequest<Result<Guid>>
{
    public Guid PayerId { get; init; }
    public Guid OrganizationId { get; init; }
    public string PlanName { get; init; } = default!;
    public string? State { get; init; }
    public string? Aliases { get; init; }
    public string? PlanIdPrefix { get; init; }
    public PlanCategory PlanCategory { get; init; }
    public PlanType PlanType { get; init; }
    public PlanProduct PlanProduct { get; init; }
    public PlanFunding PlanFunding { get; init; }
    public bool OonBenefits { get; init; }
    public decimal? TypicalCopay { get; init; }
    public decimal? PlanResponsibilityPct { get; init; }
    public decimal? PatientResponsibilityPct { get; init; }
    public decimal? TypicalDeductible { get; init; }
    public decimal? OopMax { get; init; }
    public bool NsaEligible { get; init; }
    /// <summary>
    /// Must hold a value other than NotApplicable whenever NsaEligible is true, or the handler
    /// rejects the request as invalid.
    /// </summary>
    public NsaCategory? NsaCategory { get; init; }
    public int? TimelyFilingInitialDays { get; init; }
    public int? TimelyFilingResubmissionDays { get; init; }
    public int? TimelyFilingAppealDays { get; init; }
    public PayerStatus Status { get; init; }
}
