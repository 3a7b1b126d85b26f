using FluentValidation;

namespace MeldaLix.Application.GroupProviderPlanParticipations.Commands.CreateGroupProviderPlanParticipation;

/// <summary>
/// Provider and plan may be null, and either date may be left open.
/// </summary>
public class CreateGroupProviderPlanParticipationCommandValidator : AbstractValidator<CreateGroupProviderPlanParticipationCommand>
{
    public CreateGroupProviderPlanParticipationCommandValidator()
    {
        // EntityProviderId and PlanId are both optional (non-mandatory relationships)
        // No NotEmpty rule is required for these fields.

        RuleFor(x => x.ParticipationStatus).IsInEnum();
        RuleFor(x => x.Source).IsInEnum();

        // A range is rejected only when both dates are set and the start falls after the end;
        // equal dates are allowed.
        RuleFor(x => x)
            .Must(c => !c.EffectiveFrom.HasValue || !c.EffectiveTo.HasValue || c.EffectiveFrom.Value <= c.EffectiveTo.Value)
            .WithMessage("Effective From must be on or before Effective To when both are set.");
    }
}
