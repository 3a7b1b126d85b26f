/*
 * Rejects a fee schedule delete request whose Id is null, empty or its type's default.
 */
using FluentValidation;

namespace MeldaLix.Application.FeeSchedules.Commands.DeleteFeeSchedule;

public class DeleteFeeScheduleCommandValidator : AbstractValidator<DeleteFeeScheduleCommand>
{
    public DeleteFeeScheduleCommandValidator()
    {
        RuleFor(c => c.Id).NotEmpty();
    }
}
