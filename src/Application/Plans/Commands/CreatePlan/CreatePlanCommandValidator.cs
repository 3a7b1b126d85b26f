using FluentValidation;

namespace MeldaLix.Application.Plans.Commands.CreatePlan;

public class CreatePlanCommandValidator : AbstractValidator<CreatePlanCommand>
{
    public CreatePlanCommandValidator()
    {
        RuleFor(x => x.PayerId).NotEmpty();
        RuleFor(x => x.PlanName).NotEmpty().MaximumLength(500);
        RuleFor(x => x.State).NotEmpty().MaximumLength(100);
        // Aliases and PlanIdPrefix have no NotEmpty rule, so null or empty values pass and only
        // their length is capped.
        RuleFor(x => x.Aliases).MaximumLength(2000);
        RuleFor(x => x.PlanIdPrefix).MaximumLength(100);
        RuleFor(x => x.PlanCategory).IsInEnum();
        RuleFor(x => x.PlanType).IsInEnum();
        RuleFor(x => x.PlanProduct).IsInEnum();
        RuleFor(x => x.PlanFunding).IsInEnum();
        RuleFor(x => x.Status).IsInEnum();
        // NsaCategory is required and must not be NotApplicable only when NsaEligible is true;
        // otherwise any value, including NotApplicable, passes.
        RuleFor(x => x.NsaCategory).NotNull().NotEqual(Domain.Enums.NsaCategory.NotApplicable)
            .When(x => x.NsaEligible);
    }
}
