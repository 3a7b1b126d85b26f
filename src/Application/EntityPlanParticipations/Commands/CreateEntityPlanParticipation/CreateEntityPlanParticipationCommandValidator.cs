/*
 * Declares the shape checks that run on a create request. The checks need no database access, and
 * existence and overlap are left to the handler.
 */
using FluentValidation;

namespace MeldaLix.Application.EntityPlanParticipations.Commands.CreateEntityPlanParticipation;

/// <summary>
/// Validation rules for <see cref="CreateEntityPlanParticipationCommand"/>.
/// </summary>
public class CreateEntityPlanParticipationCommandValidator
    : AbstractValidator<CreateEntityPlanParticipationCommand>
{
    public CreateEntityPlanParticipationCommandValidator()
    {
        RuleFor(x => x.EntityId)
            .NotEmpty();

        RuleFor(x => x.PayerId)
            .NotEmpty();

        RuleFor(x => x.ParticipationStatus)
            .IsInEnum();

        RuleFor(x => x.Source)
            .IsInEnum();

        // This rule spans two fields, so it targets the whole command. It fails only when both
        // dates are set and From is later, such as day 5 to day 3. Equal dates pass.
        RuleFor(x => x)
            .Must(c => c.EffectiveFrom is null || c.EffectiveTo is null || c.EffectiveFrom <= c.EffectiveTo)
            .WithMessage("Effective From must be on or before Effective To when both are set.");
    }
}
