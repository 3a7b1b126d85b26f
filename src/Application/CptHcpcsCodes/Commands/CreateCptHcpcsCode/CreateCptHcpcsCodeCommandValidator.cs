/*
 * Rejects a create command with an empty or overlong code or short description, an overlong long
 * description, or a code type that is not a defined enum value.
 */
using FluentValidation;

namespace MeldaLix.Application.CptHcpcsCodes.Commands.CreateCptHcpcsCode;

/// <summary>
/// Validation rules for the create CPT/HCPCS code command.
/// </summary>
public class CreateCptHcpcsCodeCommandValidator : AbstractValidator<CreateCptHcpcsCodeCommand>
{
    public CreateCptHcpcsCodeCommandValidator()
    {
        RuleFor(c => c.Code)
            .NotEmpty()
            .MaximumLength(20);

        RuleFor(c => c.ShortDescription)
            .NotEmpty()
            .MaximumLength(500);

        // A null or empty long description skips this check, so the field is optional.
        RuleFor(c => c.LongDescription)
            .MaximumLength(2000)
            .When(c => !string.IsNullOrEmpty(c.LongDescription));

        RuleFor(c => c.CodeType)
            .IsInEnum();
    }
}
