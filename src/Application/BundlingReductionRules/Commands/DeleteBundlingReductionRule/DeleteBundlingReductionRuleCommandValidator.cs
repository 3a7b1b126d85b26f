/*
 * Rejects delete commands whose Id is the default empty Guid, which is the only check applied.
 */
using FluentValidation;

namespace MeldaLix.Application.BundlingReductionRules.Commands.DeleteBundlingReductionRule;

public class DeleteBundlingReductionRuleCommandValidator : AbstractValidator<DeleteBundlingReductionRuleCommand>
{
    public DeleteBundlingReductionRuleCommandValidator()
    {
        RuleFor(c => c.Id)
            .NotEmpty();
    }
}
