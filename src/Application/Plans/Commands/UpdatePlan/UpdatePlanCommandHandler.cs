/*
 * Updates an existing plan from a MediatR command and reports the outcome as an Ardalis Result
 * rather than by throwing, apart from the name guard. The handler checks the name, then loads the
 * plan, the optional payer and the organization, returning NotFound when any of them is missing,
 * or Invalid when the NSA rule fails. It then derives the category-dependent fields from the
 * payer's entity type and the effective category, copies the remaining request values, and saves
 * once through the injected context.
 */
using Ardalis.GuardClauses;
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Plans.Commands.UpdatePlan;

public class UpdatePlanCommandHandler : IRequestHandler<UpdatePlanCommand, Result>
{
    private readonly IApplicationDbContext _context;

    public UpdatePlanCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result> Handle(UpdatePlanCommand request, CancellationToken cancellationToken)
    {
        // This guard throws instead of returning a Result, so a blank name fails before any
        // database lookup.
        Guard.Against.NullOrWhiteSpace(request.PlanName, nameof(request.PlanName));

        var plan = await _context.Plans
            .FirstOrDefaultAsync(p => p.Id == request.Id, cancellationToken);

        if (plan == null)
            return Result.NotFound();

        // A null PayerId is allowed: payer stays null, isNonInsurance is false, and the request's
        // category, type and product are kept as sent.
        Payer? payer = null;
        if (request.PayerId.HasValue)
        {
            payer = await _context.Payers.FindAsync(new object[] { request.PayerId.Value }, cancellationToken);
            if (payer == null)
                return Result.NotFound();
        }

        // For example, a payer whose EntityType is anything but Insurance gives true, so category,
        // type and product become NotApplicable and funding falls to NotApplicable too.
        var isNonInsurance = payer != null && payer.EntityType != PayerEntityType.Insurance;

        // Non-insurance payers always get NotApplicable, whatever category the request sends, so
        // isCommercial below is false for them too.
        var effectiveCategory = isNonInsurance
            ? PlanCategory.NotApplicable
            : request.PlanCategory;

        var isCommercial = effectiveCategory == PlanCategory.Commercial;

        // NSA Category is required when NSA Eligible is set to Yes.
        if (request.NsaEligible)
        {
            // NotApplicable counts as missing, so eligible plans must name Federal or State.
            if (!request.NsaCategory.HasValue || request.NsaCategory.Value == NsaCategory.NotApplicable)
            {
                var errors = new List<ValidationError> { new("NSA Category (Federal or State) is required when NSA Eligible is Yes.") };
                return Result.Invalid(errors);
            }
        }

        // This lookup runs after the NSA check, so a request with both a bad NSA category and a
        // missing organization returns Invalid, not NotFound.
        var organization = await _context.Organizations.FindAsync(
            new object[] { request.OrganizationId },
            cancellationToken);

        if (organization == null)
            return Result.NotFound();

        // Every early return comes before this line, so the tracked plan is left unmodified
        // whenever the handler returns NotFound or Invalid.
        plan.PayerId = request.PayerId;
        plan.OrganizationId = request.OrganizationId;
        plan.PlanName = request.PlanName.Trim();
        plan.State = request.State?.Trim();
        plan.Aliases = request.Aliases?.Trim();
        plan.PlanIdPrefix = request.PlanIdPrefix?.Trim();
        plan.PlanCategory = effectiveCategory;
        plan.PlanType = isNonInsurance ? PlanType.NotApplicable : request.PlanType;
        plan.PlanProduct = isNonInsurance ? PlanProduct.NotApplicable : request.PlanProduct;
        // Funding and out-of-network benefits apply only to commercial plans; any other category
        // stores NotApplicable and false even if the request sets them.
        plan.PlanFunding = isCommercial ? request.PlanFunding : PlanFunding.NotApplicable;
        plan.OonBenefits = isCommercial && request.OonBenefits;
        plan.TypicalCopay = request.TypicalCopay;
        plan.PlanResponsibilityPct = request.PlanResponsibilityPct;
        plan.PatientResponsibilityPct = request.PatientResponsibilityPct;
        plan.TypicalDeductible = request.TypicalDeductible;
        plan.OopMax = request.OopMax;
        plan.NsaEligible = request.NsaEligible;
        // The category is stored as sent even when NsaEligible is false.
        plan.NsaCategory = request.NsaCategory;
        plan.ProviderParticipationApplicable = true; // Auto-set every time
        plan.TimelyFilingInitialDays = request.TimelyFilingInitialDays;
        plan.TimelyFilingResubmissionDays = request.TimelyFilingResubmissionDays;
        plan.TimelyFilingAppealDays = request.TimelyFilingAppealDays;
        plan.Status = request.Status;

        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }
}
