/*
 * Validates a CreatePlanCommand, loads its payer and organization, then builds and saves a Plan
 * entity and returns its new Id. The checks run in a fixed order: a blank name throws, a missing
 * payer yields NotFound, NSA eligibility without a real NSA category yields Invalid, and a missing
 * organization yields NotFound. Nothing is added or saved until all of these pass. Fields that the
 * payer type or category make meaningless are forced to NotApplicable or false rather than taken
 * from the request.
 */
using MediatR;
using Ardalis.Result;
using Ardalis.GuardClauses;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Plans.Commands.CreatePlan;

public class CreatePlanCommandHandler : IRequestHandler<CreatePlanCommand, Result<Guid>>
{
    private readonly IApplicationDbContext _context;
    private readonly IUser _user;

    public CreatePlanCommandHandler(IApplicationDbContext context, IUser user)
    {
        _context = context;
        _user = user;
    }

    public async Task<Result<Guid>> Handle(CreatePlanCommand request, CancellationToken cancellationToken)
    {
        // Throws rather than returning a Result, so a null, empty or whitespace name reaches the
        // caller as an exception instead of a validation result.
        Guard.Against.NullOrWhiteSpace(request.PlanName, nameof(request.PlanName));

        var payer = await _context.Payers.FindAsync(new object[] { request.PayerId }, cancellationToken);
        if (payer is null)
            return Result.NotFound();

        // Non-insurance payers get an auto-populated plan with the single natural value for each field
        var isNonInsurance = payer.EntityType != PayerEntityType.Insurance;

        // Example: for a payer whose EntityType is anything but Insurance, a request asking for
        // Commercial still gets NotApplicable, which in turn makes isCommercial false.
        var effectiveCategory = isNonInsurance
            ? PlanCategory.NotApplicable
            : request.PlanCategory;

        var isCommercial = effectiveCategory == PlanCategory.Commercial;

        // Runs after the payer lookup, so an unknown payer is reported as NotFound before this NSA
        // validation is applied.
        if (request.NsaEligible && (!request.NsaCategory.HasValue ||
            request.NsaCategory.Value == NsaCategory.NotApplicable))
        {
            return Result.Invalid(new List<ValidationError>
            {
                new("NSA Category (Federal or State) is required when NSA Eligible is Yes.")
            });
        }
        var organization = await _context.Organizations
            .FindAsync(new object[] { request.OrganizationId }, cancellationToken);
        if (organization is null)
            return Result.NotFound();

        // The Id is generated here rather than by the store, so it is known before
        // SaveChangesAsync and can be returned.
        var plan = new Plan
        {
            Id = Guid.NewGuid(),
            PayerId = request.PayerId,
            OrganizationId = request.OrganizationId,
            PlanName = request.PlanName.Trim(),
            State = request.State?.Trim(),
            Aliases = request.Aliases?.Trim(),
            PlanIdPrefix = request.PlanIdPrefix?.Trim(),
            // Plan Category fixed to NotApplicable for non-insurance payers
            PlanCategory = effectiveCategory,

            // Plan Type and Product fixed to NotApplicable for non-insurance payers
            PlanType = isNonInsurance ? PlanType.NotApplicable : request.PlanType,
            PlanProduct = isNonInsurance ? PlanProduct.NotApplicable : request.PlanProduct,

            // Commercial-only fields — auto-populated for all other categories
            PlanFunding = isCommercial
                ? request.PlanFunding
                : PlanFunding.NotApplicable,

            OonBenefits = isCommercial && request.OonBenefits,

            TypicalCopay = request.TypicalCopay,
            PlanResponsibilityPct = request.PlanResponsibilityPct,
            PatientResponsibilityPct = request.PatientResponsibilityPct,
            TypicalDeductible = request.TypicalDeductible,
            OopMax = request.OopMax,
            NsaEligible = request.NsaEligible,
            NsaCategory = request.NsaCategory,
            ProviderParticipationApplicable = true,
            TimelyFilingInitialDays = request.TimelyFilingInitialDays,
            TimelyFilingResubmissionDays = request.TimelyFilingResubmissionDays,
            TimelyFilingAppealDays = request.TimelyFilingAppealDays,
            Status = request.Status,
            CreatedBy = _user.Id
        };

        // Add only starts tracking the plan, and the row is written when SaveChangesAsync
        // completes; a failure there propagates as an exception instead of a Result.
        _context.Plans.Add(plan);
        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success(plan.Id);
    }
}
