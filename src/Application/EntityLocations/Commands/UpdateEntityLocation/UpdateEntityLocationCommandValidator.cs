/*
 * Sets the FluentValidation rules for updating a location. They cover required ids, length limits
 * and a valid location type, and make a POS code required only when the type is MedicalOffice.
 */
using MeldaLix.Domain.Enums;
using FluentValidation;

namespace MeldaLix.Application.EntityLocations.Commands.UpdateEntityLocation;

public class UpdateEntityLocationCommandValidator : AbstractValidator<UpdateEntityLocationCommand>
{
    public UpdateEntityLocationCommandValidator()
    {
        RuleFor(x => x.Id).NotEmpty();
        // Each id in the list must be a non-empty Guid; an empty list has no items to check and
        // passes this rule.
        RuleForEach(x => x.EntityIds).NotEmpty();

        RuleFor(x => x.LocationName).NotEmpty().MaximumLength(500);
        RuleFor(x => x.LocationType).IsInEnum();

        RuleFor(x => x.PosCode).MaximumLength(20);
        RuleFor(x => x.PhysicalAddress).MaximumLength(1000);

        // For a MedicalOffice, a blank POS code fails validation; the 20-character limit above
        // still applies.
        When(x => x.LocationType == LocationType.MedicalOffice, () =>
        {
            RuleFor(x => x.PosCode).NotEmpty().WithMessage("POS is required for a Medical Office.");
        });
    }
}
