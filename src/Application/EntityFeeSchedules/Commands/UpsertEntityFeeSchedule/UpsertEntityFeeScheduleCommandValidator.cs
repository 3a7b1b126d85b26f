/*
 * Validates upsert commands: the entity id must be non-empty and both strategies must be defined
 * enum values. Each Medicare percent is checked only when its own strategy is MedicarePercent;
 * under any other strategy the percent is not validated at all.
 */
namespace MeldaLix.Application.EntityFeeSchedules.Commands.UpsertEntityFeeSchedule;

using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using FluentValidation;
using MediatR;

public class UpsertEntityFeeScheduleCommandValidator : AbstractValidator<UpsertEntityFeeScheduleCommand>
{
    public UpsertEntityFeeScheduleCommandValidator()
    {
        RuleFor(x => x.EntityId).NotEmpty();
        RuleFor(x => x.BillableCommercialInStrategy).IsInEnum();
        RuleFor(x => x.ExpectedCommercialInStrategy).IsInEnum();

        // ApplyConditionTo.CurrentValidator ties the HasValue condition to GreaterThan alone, so
        // NotNull still runs; a null gives only the required message, 0 fails GreaterThan, and 85
        // passes.
        When(x => x.BillableCommercialInStrategy == CommercialInStrategy.MedicarePercent, () =>
        {
            RuleFor(x => x.BillableMedicarePercent)
                .NotNull()
                .WithMessage("Billable Medicare % is required when the Billable strategy is Medicare %.")
                .GreaterThan(0)
                .When(x => x.BillableMedicarePercent.HasValue, ApplyConditionTo.CurrentValidator);
        });

        // Mirrors the Billable rule for the Expected side, judged independently, so one strategy
        // can be MedicarePercent while the other is not.
        When(x => x.ExpectedCommercialInStrategy == CommercialInStrategy.MedicarePercent, () =>
        {
            RuleFor(x => x.ExpectedMedicarePercent)
                .NotNull()
                .WithMessage("Expected Medicare % is required when the Expected strategy is Medicare %.")
                .GreaterThan(0)
                .When(x => x.ExpectedMedicarePercent.HasValue, ApplyConditionTo.CurrentValidator);
        });
    }
}
