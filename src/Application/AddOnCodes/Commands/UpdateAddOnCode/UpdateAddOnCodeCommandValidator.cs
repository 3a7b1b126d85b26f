/*
 * Validates update commands. Id and Code are required, Code may have at most 20 characters, the
 * optional descriptions are capped at 500 and 2000 characters, and CodeType must be a defined enum
 * value.
 */
using FluentValidation;

namespace MeldaLix.Application.AddOnCodes.Commands.UpdateAddOnCode;

public class UpdateAddOnCodeCommandValidator : AbstractValidator<UpdateAddOnCodeCommand>
{
    public UpdateAddOnCodeCommandValidator()
    {
        RuleFor(c => c.Id)
            .NotEmpty().WithMessage("AddOnCode ID is required");

        // The 20-character limit counts the raw input, so leading and trailing spaces count even
        // though the handler trims them later.
        RuleFor(c => c.Code)
            .NotEmpty().WithMessage("Code is required")
            .MaximumLength(20).WithMessage("Code must not exceed 20 characters");

        // These length limits apply only to non-empty text, so a null or empty description always
        // passes.
        When(c => !string.IsNullOrEmpty(c.ShortDescription), () =>
        {
            RuleFor(c => c.ShortDescription)
                .MaximumLength(500).WithMessage("Short description must not exceed 500 characters");
        });

        When(c => !string.IsNullOrEmpty(c.LongDescription), () =>
        {
            RuleFor(c => c.LongDescription)
                .MaximumLength(2000).WithMessage("Long description must not exceed 2000 characters");
        });

        RuleFor(c => c.CodeType)
            .IsInEnum().WithMessage("Invalid CPT/HCPCS code type");
    }
}
