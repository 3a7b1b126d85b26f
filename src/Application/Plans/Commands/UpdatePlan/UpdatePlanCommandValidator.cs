/*
 * Validates an UpdatePlanCommand with FluentValidation: it requires an id, plan name and state,
 * caps text lengths, limits the enum fields to defined values and ties NsaCategory to NsaEligible.
 */
using FluentValidation;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Plans.Commands.UpdatePlan;

public class UpdatePlanCommandValidator : AbstractValidator<UpdatePlanCommand>
{
    public UpdatePlanCommandValidator()
    {
        RuleFor(x => x.Id).NotEmpty();
        // The When guard keeps PayerId.Value from being read when PayerId is null, which would
        // throw.
        RuleFor(x => x.PayerId.Value).NotEmpty().When(x => x.PayerId.HasValue);
        RuleFor(x => x.PlanName).NotEmpty().MaximumLength(500);
        RuleFor(x => x.State).NotEmpty().MaximumLength(100);
        RuleFor(x => x.Aliases).MaximumLength(2000);
        RuleFor(x => x.PlanIdPrefix).MaximumLength(100);
        // IsInEnum rejects integers cast to the enum type that match no declared member.
        RuleFor(x => x.PlanCategory).IsInEnum();
        RuleFor(x => x.PlanType).IsInEnum();
        RuleFor(x => x.PlanProduct).IsInEnum();
        RuleFor(x => x.PlanFunding).IsInEnum();
        RuleFor(x => x.Status).IsInEnum();
        // When NsaEligible is true, the category must be supplied and cannot be NotApplicable.
        RuleFor(x => x.NsaCategory)
            .NotNull()
            .NotEqual(NsaCategory.NotApplicable)
            .When(x => x.NsaEligible);
    }
}
