/*
 * Checks the create command before handling: facility and payer must be non-empty, both enum
 * values must be defined members, and a start date may not come after an end date when both are
 * given.
 */
using FluentValidation;

namespace MeldaLix.Application.FacilityPlanParticipations.Commands.CreateFacilityPlanParticipation;

public class CreateFacilityPlanParticipationCommandValidator : AbstractValidator<CreateFacilityPlanParticipationCommand>
{
    public CreateFacilityPlanParticipationCommandValidator()
    {
        RuleFor(x => x.FacilityId).NotEmpty();
        RuleFor(x => x.PayerId).NotEmpty();
        // IsInEnum also rejects integers cast to the enum type that match no declared member.
        RuleFor(x => x.ParticipationStatus).IsInEnum();
        RuleFor(x => x.Source).IsInEnum();

        // Cross-field rule. Both bounds may be null (open bound);
        // only enforce ordering when both are present.
        RuleFor(x => x)
            .Must(c => !(c.EffectiveFrom.HasValue && c.EffectiveTo.HasValue
                        && c.EffectiveFrom.Value > c.EffectiveTo.Value))
            .WithMessage("Effective From must be on or before Effective To when both are set.");
    }
}
