/*
 * Rejects create commands with a missing CPT code or one over 20 characters, an undefined rule
 * type, a rule name over 200 characters, or an end date before the start date.
 */
using FluentValidation;

namespace MeldaLix.Application.BundlingReductionRules.Commands.CreateBundlingReductionRule;

public class CreateBundlingReductionRuleCommandValidator : AbstractValidator<CreateBundlingReductionRuleCommand>
{
    public CreateBundlingReductionRuleCommandValidator()
    {
        RuleFor(c => c.PrimaryCptCode)
            .NotEmpty()
            .MaximumLength(20);

        RuleFor(c => c.SecondaryCptCode)
            .NotEmpty()
            .MaximumLength(20);

        RuleFor(c => c.RuleType)
            .IsInEnum();

        RuleFor(c => c.RuleName)
            .MaximumLength(200)
            .When(c => !string.IsNullOrEmpty(c.RuleName));

        // The date order is checked only when both dates are set, so a rule with either date null
        // passes. Equal dates are allowed.
        RuleFor(c => c.EffectiveEndDate)
            .GreaterThanOrEqualTo(c => c.EffectiveStartDate)
            .When(c => c.EffectiveStartDate.HasValue && c.EffectiveEndDate.HasValue);
    }
}
