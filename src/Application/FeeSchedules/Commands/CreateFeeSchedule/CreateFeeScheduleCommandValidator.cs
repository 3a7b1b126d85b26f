/*
 * Validates a create fee schedule command: enums must be defined values, optional text is
 * length-capped, and years, quarters and the multiplier are range-checked.
 */
using FluentValidation;

namespace MeldaLix.Application.FeeSchedules.Commands.CreateFeeSchedule;

public class CreateFeeScheduleCommandValidator : AbstractValidator<CreateFeeScheduleCommand>
{
    public CreateFeeScheduleCommandValidator()
    {
        // Optional text rules apply only to non-empty values, so null or empty strings pass.
        RuleFor(c => c.ScheduleCode).MaximumLength(50).When(c => !string.IsNullOrEmpty(c.ScheduleCode));
        RuleFor(c => c.Category).IsInEnum();
        RuleFor(c => c.CalculationModel).IsInEnum();
        RuleFor(c => c.State).MaximumLength(2).When(c => !string.IsNullOrEmpty(c.State));
        RuleFor(c => c.GeoType).IsInEnum();
        RuleFor(c => c.GeoCode).MaximumLength(50).When(c => !string.IsNullOrEmpty(c.GeoCode));
        RuleFor(c => c.GeoName).MaximumLength(200).When(c => !string.IsNullOrEmpty(c.GeoName));
        RuleFor(c => c.BillingType).IsInEnum();
        // At least one year is required, each from 2000 to 2100; Quarters may be empty, but any
        // quarter given must be 1 to 4.
        RuleFor(c => c.Years).NotEmpty().WithMessage("At least one year is required.");
        RuleForEach(c => c.Years).InclusiveBetween(2000, 2100);
        RuleForEach(c => c.Quarters).InclusiveBetween(1, 4);
        RuleFor(c => c.MultiplierPct).GreaterThanOrEqualTo(0).LessThanOrEqualTo(10m);
        // A null FallbackCategory passes; a set value must be a defined member.
        RuleFor(c => c.FallbackCategory).IsInEnum().When(c => c.FallbackCategory.HasValue);
        RuleFor(c => c.Status).IsInEnum();
        RuleFor(c => c.Source).MaximumLength(500).When(c => !string.IsNullOrEmpty(c.Source));
        RuleFor(c => c.Notes).MaximumLength(2000).When(c => !string.IsNullOrEmpty(c.Notes));
    }
}
