/*
 * Checks an update of a procedure grouping rule before it is handled. The id must be non-empty,
 * the code, name and CPT/HCPCS code must be present and within their length limits, and the sort
 * order must be zero or more.
 */
using FluentValidation;

namespace MeldaLix.Application.ProcedureGroupingRules.Commands.UpdateProcedureGroupingRule;

public class UpdateProcedureGroupingRuleCommandValidator : AbstractValidator<UpdateProcedureGroupingRuleCommand>
{
    public UpdateProcedureGroupingRuleCommandValidator()
    {
        RuleFor(c => c.Id)
            .NotEmpty();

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

        // The When guard runs this check only when both dates are set, so the start date's ! never
        // meets null. An end equal to the start passes, and either date given alone goes
        // unchecked.
        RuleFor(c => c.EffectiveEndDate)
            .GreaterThanOrEqualTo(c => c.EffectiveStartDate!.Value)
            .When(c => c.EffectiveStartDate.HasValue && c.EffectiveEndDate.HasValue);
    }
}
