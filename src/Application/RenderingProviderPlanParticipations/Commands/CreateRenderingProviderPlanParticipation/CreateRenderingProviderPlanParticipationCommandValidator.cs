/*
 * Rejects create commands that have an empty provider Id, an undefined status or source value, or
 * a start date later than the end date.
 */
using FluentValidation;

namespace MeldaLix.Application.RenderingProviderPlanParticipations.Commands.CreateRenderingProviderPlanParticipation;

public class CreateRenderingProviderPlanParticipationCommandValidator : AbstractValidator<CreateRenderingProviderPlanParticipationCommand>
{
    public CreateRenderingProviderPlanParticipationCommandValidator()
    {
        RuleFor(x => x.EntityProviderId).NotEmpty();
        RuleFor(x => x.ParticipationStatus).IsInEnum();
        RuleFor(x => x.Source).IsInEnum();
        // Either bound may be null, and the check applies only when both are set; equal dates
        // pass.
        RuleFor(x => x)
            .Must(c => !c.EffectiveFrom.HasValue || !c.EffectiveTo.HasValue || c.EffectiveFrom.Value <= c.EffectiveTo.Value)
            .WithMessage("Effective From must be on or before Effective To when both are set.");
    }
}
