/*
 * Rejects a fee schedule line delete request whose Id is null, empty or its type's default.
 */
using FluentValidation;

namespace MeldaLix.Application.FeeSchedules.Commands.DeleteFeeScheduleLine;

public class DeleteFeeScheduleLineCommandValidator : AbstractValidator<DeleteFeeScheduleLineCommand>
{
    public DeleteFeeScheduleLineCommandValidator()
    {
        RuleFor(c => c.Id).NotEmpty();
    }
}
