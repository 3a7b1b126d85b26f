/*
 * Applies the create rules' limits to an edited fee schedule line, but requires the line's own Id
 * instead of its schedule id.
 */
using FluentValidation;

namespace MeldaLix.Application.FeeSchedules.Commands.UpdateFeeScheduleLine;

public class UpdateFeeScheduleLineCommandValidator : AbstractValidator<UpdateFeeScheduleLineCommand>
{
    public UpdateFeeScheduleLineCommandValidator()
    {
        // Guid.Empty fails NotEmpty, so an unset Id is rejected.
        RuleFor(c => c.Id)
            .NotEmpty();

        RuleFor(c => c.CptHcpcs)
            .NotEmpty()
            .MaximumLength(20);

        RuleFor(c => c.Modifier)
            .MaximumLength(10)
            .When(c => !string.IsNullOrEmpty(c.Modifier));

        RuleFor(c => c.FeeAmount)
            .GreaterThanOrEqualTo(0);

        // A negative Rv fails, while a null one skips the check.
        RuleFor(c => c.Rv)
            .GreaterThanOrEqualTo(0)
            .When(c => c.Rv.HasValue);

        RuleFor(c => c.PctcIndicator)
            .IsInEnum()
            .When(c => c.PctcIndicator.HasValue);
    }
}
