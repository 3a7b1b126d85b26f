/*
 * Rules for the create command: Code and Description are required, with at most 20 and 500
 * characters. Version is optional but capped at 20, since the handler defaults a blank one.
 */
using FluentValidation;

namespace MeldaLix.Application.IcdCodes.Commands.CreateIcdCode;

public class CreateIcdCodeCommandValidator : AbstractValidator<CreateIcdCodeCommand>
{
    public CreateIcdCodeCommandValidator()
    {
        RuleFor(c => c.Code)
            .NotEmpty()
            .MaximumLength(20);

        RuleFor(c => c.Description)
            .NotEmpty()
            .MaximumLength(500);

        RuleFor(c => c.Version)
            .MaximumLength(20);
    }
}
