/*
 * Requires a non-empty Id, so Guid.Empty is rejected.
 */
using FluentValidation;

namespace MeldaLix.Application.Modifiers.Commands.DeleteModifier;

public class DeleteModifierCommandValidator : AbstractValidator<DeleteModifierCommand>
{
    public DeleteModifierCommandValidator()
    {
        RuleFor(c => c.Id).NotEmpty();
    }
}
