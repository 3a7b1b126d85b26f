/*
 * Applies the create rules plus a non-empty Id, so an update cannot set an undefined enum value or
 * a start date later than the end date.
 */
using FluentValidation;

namespace MeldaLix.Application.RenderingProviderPlanParticipations.Commands.UpdateRenderingProviderPlanParticipation;

public class UpdateRenderingProviderPlanParticipationCommandValidator : AbstractValidator<UpdateRenderingProviderPlanParticipationCommand>
{
    public UpdateRenderingProviderPlanParticipationCommandValidator()
    {
        RuleFor(x => x.Id).NotEmpty();
        RuleFor(x => x.EntityProviderId).NotEmpty();
        RuleFor(x => x.ParticipationStatus).IsInEnum();
        RuleFor(x => x.Source).IsInEnum();
        // Ranges with either bound null pass, and so do equal start and end dates.
        RuleFor(x => x)
            .Must(c => !c.EffectiveFrom.HasValue || !c.EffectiveTo.HasValue || c.EffectiveFrom.Value <= c.EffectiveTo.Value)
            .WithMessage("Effective From must be on or before Effective To when both are set.");
    }
}
