using Ardalis.Result;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Plans.Queries.GetPlanDetail;

/// <summary>Read-only detail projection for a single Plan.</summary>
/// <param name="OonBenefits">True when out-of-network episodes are covered by this plan.</param>
/// <param name="TypicalCopay">Typical copay in USD. Null when not captured.</param>
/// <param name="PlanResponsibilityPct">Typical plan share (0–100), e.g. 80 meaning 80%. Null when not captured.</param>
/// <param name="NsaEligible">True when No Surprises Act protections apply.</param>
/// <param name="ProviderParticipationApplicable">True when provider network participation is relevant for this plan.</param>
/// <param name="TimelyFilingInitialDays">Timely-filing window for initial claim submission in days.</param>
/// <param name="TimelyFilingResubmissionDays">Timely-filing window for resubmissions in days.</param>
/// <param name="TimelyFilingAppealDays">Timely-filing window for appeals in days.</param>
public record PlanDetailDto(
    Guid   Id,
    Guid?  PayerId,
    string? PayerName,
    Guid?  OrganizationId,
    string PlanName,
    string? State,
    string? Aliases,
    string? PlanIdPrefix,
    PlanCategory PlanCategory,
    PlanType PlanType,
    PlanProduct PlanProduct,
    PlanFunding PlanFunding,
    bool   OonBenefits,
    decimal?  TypicalCopay,
    decimal?  PlanResponsibilityPct,
    decimal?  PatientResponsibilityPct,
    decimal?  TypicalDeductible,
    decimal?  OopMax,
    bool   NsaEligible,
    NsaCategory? NsaCategory,
    bool   ProviderParticipationApplicable,
    int?   TimelyFilingInitialDays,
    int?   TimelyFilingResubmissionDays,
    int?   TimelyFilingAppealDays,
    PayerStatus Status) : AuditableDetailDto;

/// <summary>Queries a single Plan detail record including audit metadata.</summary>
public record GetPlanDetailQuery(Guid Id) : IRequest<Result<PlanDetailDto>>;
