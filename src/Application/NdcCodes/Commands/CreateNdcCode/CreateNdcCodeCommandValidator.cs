/*
 * Defines FluentValidation rules for creating an NDC code: value and description are required and
 * capped at 20 and 500 characters, while package size and unit of measure are optional.
 */
using FluentValidation;

namespace MeldaLix.Application.NdcCodes.Commands.CreateNdcCode;

public class CreateNdcCodeCommandValidator : AbstractValidator<CreateNdcCodeCommand>
{
    public CreateNdcCodeCommandValidator()
    {
        RuleFor(c => c.NdcCodeValue)
            .NotEmpty().WithMessage("NDC code value is required.")
            .MaximumLength(20).WithMessage("NDC code value must not exceed 20 characters.");

        RuleFor(c => c.Description)
            .NotEmpty().WithMessage("Description is required.")
            .MaximumLength(500).WithMessage("Description must not exceed 500 characters.");

        // The When guard skips the cap for null or empty values, but whitespace-only input is
        // still length-checked.
        RuleFor(c => c.PackageSize)
            .MaximumLength(50).WithMessage("Package size must not exceed 50 characters.")
            .When(c => !string.IsNullOrEmpty(c.PackageSize));

        RuleFor(c => c.UnitOfMeasure)
            .MaximumLength(20).WithMessage("Unit of measure must not exceed 20 characters.")
            .When(c => !string.IsNullOrEmpty(c.UnitOfMeasure));
    }
}
