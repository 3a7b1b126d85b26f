/*
 * Checks an update fee schedule request one rule at a time: optional text is length-checked only
 * when supplied, and enum fields must hold defined values.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using MediatR;

namespace MeldaLix.Application.FeeSchedules.Commands.UpdateFeeSchedule;

public class UpdateFeeScheduleCommandValidator : AbstractValidator<UpdateFeeScheduleCommand>
{
    public UpdateFeeScheduleCommandValidator()
    {
        RuleFor(c => c.Id).NotEmpty();
        RuleFor(c => c.ScheduleCode).MaximumLength(50).When(c => !string.IsNullOrEmpty(c.ScheduleCode));
        RuleFor(c => c.Category).IsInEnum();
        RuleFor(c => c.CalculationModel).IsInEnum();
        RuleFor(c => c.State).MaximumLength(2).When(c => !string.IsNullOrEmpty(c.State));
        RuleFor(c => c.GeoType).IsInEnum();
        RuleFor(c => c.GeoCode).MaximumLength(50).When(c => !string.IsNullOrEmpty(c.GeoCode));
        RuleFor(c => c.GeoName).MaximumLength(200).When(c => !string.IsNullOrEmpty(c.GeoName));
        RuleFor(c => c.BillingType).IsInEnum();
        // A null or empty Years fails here, and the next rule requires each year to fall in 2000
        // through 2100.
        RuleFor(c => c.Years).NotEmpty().WithMessage("At least one year is required.");
        RuleForEach(c => c.Years).InclusiveBetween(2000, 2100);
        // Quarters has no NotEmpty rule, so an empty collection passes and only values outside 1
        // to 4 fail.
        RuleForEach(c => c.Quarters).InclusiveBetween(1, 4);
        // Both bounds are inclusive: 0 and 10 pass, while -1 and 11 fail.
        RuleFor(c => c.MultiplierPct).GreaterThanOrEqualTo(0).LessThanOrEqualTo(10);
        // A null fallback skips the enum check, and a set value must be a defined member.
        RuleFor(c => c.FallbackCategory).IsInEnum().When(c => c.FallbackCategory.HasValue);
        RuleFor(c => c.Status).IsInEnum();
        RuleFor(c => c.Source).MaximumLength(500).When(c => !string.IsNullOrEmpty(c.Source));
        RuleFor(c => c.Notes).MaximumLength(2000).When(c => !string.IsNullOrEmpty(c.Notes));
    }
}
