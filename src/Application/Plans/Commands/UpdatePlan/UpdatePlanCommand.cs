using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Plans.Commands.UpdatePlan;

/// <summary>
/// CQRS Update command for Plan aggregate.
/// Modifies Id, PayerId, PlanName, State, Aliases, PlanIdPrefix, PlanCategory, PlanType, PlanProduct, PlanFunding, OonBenefits, TypicalCopay, PlanResponsibilityPct, PatientResponsibilityPct, TypicalDeductible, OopMax, NsaEligible, NsaCategory, TimelyFilingInitialDays, TimelyFilingResubmissionDays, TimelyFilingAppealDays, Status, OrganizationId
/// </summary>
public record UpdatePlanCommand(
    Guid Id,
    Guid? PayerId,
    string PlanName,
    string? State,
    string? Aliases,
    string? PlanIdPrefix,
    PlanCategory PlanCategory,
    PlanType PlanType,
    PlanProduct PlanProduct,
    PlanFunding PlanFunding,
    bool OonBenefits,
    decimal? TypicalCopay,
    decimal? PlanResponsibilityPct,
    decimal? PatientResponsibilityPct,
    decimal? TypicalDeductible,
    decimal? OopMax,
    bool NsaEligible,
    NsaCategory? NsaCategory,
    int? TimelyFilingInitialDays,
    int? TimelyFilingResubmissionDays,
    int? TimelyFilingAppealDays,
    PayerStatus Status,
    Guid OrganizationId
) : IRequest<Result>;
