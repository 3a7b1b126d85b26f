/*
 * Sets length limits and required fields for update requests, and checks optional text only when
 * it is present.
 */
using FluentValidation;

namespace MeldaLix.Application.Facilities.Commands.UpdateFacility;

public class UpdateFacilityCommandValidator : AbstractValidator<UpdateFacilityCommand>
{
    public UpdateFacilityCommandValidator()
    {
        RuleFor(c => c.Name).NotEmpty().MaximumLength(500);
        RuleFor(c => c.FacilityType).NotEmpty().MaximumLength(100);
        // Limits are checked before trimming, so padded input can fail even when its trimmed form
        // would fit.
        RuleFor(c => c.AddressLine1).MaximumLength(500).When(c => c.AddressLine1 != null);
        RuleFor(c => c.AddressLine2).MaximumLength(500).When(c => c.AddressLine2 != null);
        RuleFor(c => c.ZipCode).MaximumLength(20).When(c => c.ZipCode != null);
        RuleFor(c => c.EntityId).NotEmpty();
        RuleFor(c => c.PosCode).MaximumLength(20).When(c => c.PosCode != null);
    }
}
