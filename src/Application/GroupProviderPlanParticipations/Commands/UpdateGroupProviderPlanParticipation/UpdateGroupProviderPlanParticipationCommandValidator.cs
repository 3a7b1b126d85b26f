using FluentValidation;

namespace MeldaLix.Application.GroupProviderPlanParticipations.Commands.UpdateGroupProviderPlanParticipation;

/// <summary>
/// Id must be set; provider and plan may be null, and the two dates may each be open.
/// </summary>
public class UpdateGroupProviderPlanParticipationCommandValidator : AbstractValidator<UpdateGroupProviderPlanParticipationCommand>
{
    public UpdateGroupProviderPlanParticipationCommandValidator()
    {
        RuleFor(x => x.Id).NotEmpty();

        // EntityProviderId and PlanId are both optional (non-mandatory relationships)
        // No NotEmpty rule is required for these fields.

        RuleFor(x => x.ParticipationStatus).IsInEnum();
        RuleFor(x => x.Source).IsInEnum();

        // Dates are compared only when both are present, so an open start or end always passes;
        // equal dates form a one-day range.
        RuleFor(x => x)
            .Must(c => !c.EffectiveFrom.HasValue || !c.EffectiveTo.HasValue || c.EffectiveFrom.Value <= c.EffectiveTo.Value)
            .WithMessage("Effective From must be on or before Effective To when both are set.");
    }
}
