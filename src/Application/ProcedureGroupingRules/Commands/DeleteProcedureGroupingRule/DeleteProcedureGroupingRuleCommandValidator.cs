/*
 * Rejects a delete request whose Id is Guid.Empty, because NotEmpty fails on the default Guid.
 */
using FluentValidation;

namespace MeldaLix.Application.ProcedureGroupingRules.Commands.DeleteProcedureGroupingRule;

public class DeleteProcedureGroupingRuleCommandValidator : AbstractValidator<DeleteProcedureGroupingRuleCommand>
{
    public DeleteProcedureGroupingRuleCommandValidator()
    {
        RuleFor(c => c.Id)
            .NotEmpty();
    }
}
