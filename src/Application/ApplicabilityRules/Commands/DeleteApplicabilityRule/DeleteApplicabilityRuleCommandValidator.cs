/*
 * Requires a non-empty Id on a delete command; no other field is checked.
 */
using FluentValidation;

namespace MeldaLix.Application.ApplicabilityRules.Commands.DeleteApplicabilityRule;

public class DeleteApplicabilityRuleCommandValidator : AbstractValidator<DeleteApplicabilityRuleCommand>
{
    public DeleteApplicabilityRuleCommandValidator()
    {
        RuleFor(c => c.Id).NotEmpty();
    }
}
