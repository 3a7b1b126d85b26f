/*
 * Declares input rules for creating a procedure grouping rule: required, length-capped strings and
 * a non-negative sort order.
 */
using FluentValidation;

namespace MeldaLix.Application.ProcedureGroupingRules.Commands.CreateProcedureGroupingRule;

public class CreateProcedureGroupingRuleCommandValidator : AbstractValidator<CreateProcedureGroupingRuleCommand>
{
    public CreateProcedureGroupingRuleCommandValidator()
    {
        RuleFor(c => c.GroupCode)
            .NotEmpty()
            .MaximumLength(50);

        RuleFor(c => c.GroupName)
            .NotEmpty()
            .MaximumLength(200);

        RuleFor(c => c.CptHcpcsCode)
            .NotEmpty()
            .MaximumLength(20);

        RuleFor(c => c.SortOrder)
            .GreaterThanOrEqualTo(0);

        // Compared only when both dates are set, so either may be left open, and equal start and
        // end dates pass.
        RuleFor(c => c.EffectiveEndDate)
            .GreaterThanOrEqualTo(c => c.EffectiveStartDate)
            .When(c => c.EffectiveStartDate.HasValue && c.EffectiveEndDate.HasValue);
    }
}
