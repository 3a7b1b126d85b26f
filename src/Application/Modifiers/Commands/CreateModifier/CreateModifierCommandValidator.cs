/*
 * Rejects a create request whose code is empty or over 10 characters, whose description is empty
 * or over 200, or whose type is undefined.
 */
using FluentValidation;

namespace MeldaLix.Application.Modifiers.Commands.CreateModifier;

public class CreateModifierCommandValidator : AbstractValidator<CreateModifierCommand>
{
    public CreateModifierCommandValidator()
    {
        RuleFor(c => c.ModifierCode).NotEmpty().MaximumLength(10);
        RuleFor(c => c.Description).NotEmpty().MaximumLength(200);
        RuleFor(c => c.ModifierType).IsInEnum();
    }
}
