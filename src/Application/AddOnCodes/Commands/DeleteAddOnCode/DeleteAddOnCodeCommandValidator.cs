/*
 * Rejects a delete command whose Id is null, empty or the default value of its type.
 */
using FluentValidation;

namespace MeldaLix.Application.AddOnCodes.Commands.DeleteAddOnCode;

public class DeleteAddOnCodeCommandValidator : AbstractValidator<DeleteAddOnCodeCommand>
{
    public DeleteAddOnCodeCommandValidator()
    {
        RuleFor(c => c.Id)
            .NotEmpty().WithMessage("AddOnCode ID is required");
    }
}
