/*
 * Rejects creation commands with an empty or over-20-character code, overlong descriptions, or an
 * undefined code type.
 */
using FluentValidation;

namespace MeldaLix.Application.AddOnCodes.Commands.CreateAddOnCode;

public class CreateAddOnCodeCommandValidator : AbstractValidator<CreateAddOnCodeCommand>
{
    public CreateAddOnCodeCommandValidator()
    {
        RuleFor(c => c.Code)
            .NotEmpty()
            .MaximumLength(20);

        // The When guard skips the length check for null or empty text, so both descriptions stay
        // optional.
        RuleFor(c => c.ShortDescription)
            .MaximumLength(500)
            .When(c => !string.IsNullOrEmpty(c.ShortDescription));

        RuleFor(c => c.LongDescription)
            .MaximumLength(2000)
            .When(c => !string.IsNullOrEmpty(c.LongDescription));

        RuleFor(c => c.CodeType).IsInEnum();
    }
}
