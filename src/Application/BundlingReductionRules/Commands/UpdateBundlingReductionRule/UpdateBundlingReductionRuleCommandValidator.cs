/*
 * Applies the same field rules as the create validator to update commands and also requires a
 * non-empty Id.
 */
using FluentValidation;

namespace MeldaLix.Application.BundlingReductionRules.Commands.UpdateBundlingReductionRule;

public class UpdateBundlingReductionRuleCommandValidator : AbstractValidator<UpdateBundlingReductionRuleCommand>
{
    public UpdateBundlingReductionRuleCommandValidator()
    {
        RuleFor(c => c.Id)
            .NotEmpty();

        RuleFor(c => c.PrimaryCptCode)
            .NotEmpty()
            .MaximumLength(20);

        RuleFor(c => c.SecondaryCptCode)
            .NotEmpty()
            .MaximumLength(20);

        RuleFor(c => c.RuleType)
            .IsInEnum();

        // A null or empty name skips the length check, so clearing the name is accepted.
        RuleFor(c => c.RuleName)
            .MaximumLength(200)
            .When(c => !string.IsNullOrEmpty(c.RuleName));

        RuleFor(c => c.EffectiveEndDate)
            .GreaterThanOrEqualTo(c => c.EffectiveStartDate)
            .When(c => c.EffectiveStartDate.HasValue && c.EffectiveEndDate.HasValue);
    }
}
