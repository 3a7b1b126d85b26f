/*
 * Validates update requests: Id, NdcCodeValue and Description must be non-empty, and the two
 * strings are capped at 20 and 500 characters.
 */
using FluentValidation;

namespace MeldaLix.Application.NdcCodes.Commands.UpdateNdcCode;

public class UpdateNdcCodeCommandValidator : AbstractValidator<UpdateNdcCodeCommand>
{
    public UpdateNdcCodeCommandValidator()
    {
        RuleFor(c => c.Id).NotEmpty();
        RuleFor(c => c.NdcCodeValue).NotEmpty().MaximumLength(20);
        RuleFor(c => c.Description).NotEmpty().MaximumLength(500);
        // The length caps on the optional fields apply only when a value is given, so null or
        // empty passes. The check counts the untrimmed text.
        RuleFor(c => c.PackageSize).MaximumLength(50).When(c => !string.IsNullOrEmpty(c.PackageSize));
        RuleFor(c => c.UnitOfMeasure).MaximumLength(20).When(c => !string.IsNullOrEmpty(c.UnitOfMeasure));
    }
}
