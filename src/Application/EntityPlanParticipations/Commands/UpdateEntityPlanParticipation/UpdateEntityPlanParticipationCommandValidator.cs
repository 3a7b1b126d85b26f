/*
 * Applies the same shape checks to an update request and also requires a non-empty Id for the
 * record being changed. The existence lookups, the overlap check and the copying of fields stay in
 * the handler.
 */
using FluentValidation;

namespace MeldaLix.Application.EntityPlanParticipations.Commands.UpdateEntityPlanParticipation;

/// <summary>
/// Validation rules for <see cref="UpdateEntityPlanParticipationCommand"/>.
/// </summary>
public class UpdateEntityPlanParticipationCommandValidator
    : AbstractValidator<UpdateEntityPlanParticipationCommand>
{
    public UpdateEntityPlanParticipationCommandValidator()
    {
        RuleFor(x => x.Id)
            .NotEmpty();

        RuleFor(x => x.EntityId)
            .NotEmpty();

        RuleFor(x => x.PayerId)
            .NotEmpty();

        RuleFor(x => x.ParticipationStatus)
            .IsInEnum();

        RuleFor(x => x.Source)
            .IsInEnum();

        // A null date on either side passes, which matches how the handler's overlap query treats
        // null as an open end.
        RuleFor(x => x)
            .Must(c => c.EffectiveFrom is null || c.EffectiveTo is null || c.EffectiveFrom <= c.EffectiveTo)
            .WithMessage("Effective From must be on or before Effective To when both are set.");
    }
}
