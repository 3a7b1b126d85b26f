/*
 * Rejects a new fee schedule line that has no schedule or code, an overlong code or modifier, a
 * negative fee or Rv, or an undefined PctcIndicator.
 */
using FluentValidation;

namespace MeldaLix.Application.FeeSchedules.Commands.CreateFeeScheduleLine;

public class CreateFeeScheduleLineCommandValidator : AbstractValidator<CreateFeeScheduleLineCommand>
{
    public CreateFeeScheduleLineCommandValidator()
    {
        RuleFor(c => c.FeeScheduleId)
            .NotEmpty();

        RuleFor(c => c.CptHcpcs)
            .NotEmpty()
            .MaximumLength(20);

        // A null or empty modifier passes; only a filled one is length-checked.
        RuleFor(c => c.Modifier)
            .MaximumLength(10)
            .When(c => !string.IsNullOrEmpty(c.Modifier));

        RuleFor(c => c.FeeAmount)
            .GreaterThanOrEqualTo(0);

        // A null Rv or PctcIndicator passes; only set values are checked.
        RuleFor(c => c.Rv)
            .GreaterThanOrEqualTo(0)
            .When(c => c.Rv.HasValue);

        RuleFor(c => c.PctcIndicator)
            .IsInEnum()
            .When(c => c.PctcIndicator.HasValue);
    }
}
