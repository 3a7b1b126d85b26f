/*
 * Applies the same field rules as creation and also requires a non-empty Id, since the update
 * handler looks the record up by it.
 */
using FluentValidation;

namespace MeldaLix.Application.Modifiers.Commands.UpdateModifier;

public class UpdateModifierCommandValidator : AbstractValidator<UpdateModifierCommand>
{
    public UpdateModifierCommandValidator()
    {
        RuleFor(c => c.Id).NotEmpty();
        RuleFor(c => c.ModifierCode).NotEmpty().MaximumLength(10);
        RuleFor(c => c.Description).NotEmpty().MaximumLength(200);
        RuleFor(c => c.ModifierType).IsInEnum();
    }
}
