/*
 * Rejects a create-entity-location command whose entity ids, name, type, POS code or address break
 * these limits, adding a POS rule only for medical offices.
 */
using FluentValidation;

namespace MeldaLix.Application.EntityLocations.Commands.CreateEntityLocation
{
    public class CreateEntityLocationCommandValidator : AbstractValidator<CreateEntityLocationCommand>
    {
        public CreateEntityLocationCommandValidator()
        {
            // Only each element of EntityIds is checked for emptiness, so an empty list passes.
            RuleForEach(x => x.EntityIds).NotEmpty();
            RuleFor(x => x.LocationName).NotEmpty().MaximumLength(500);
            RuleFor(x => x.LocationType).IsInEnum();
            RuleFor(x => x.PosCode).MaximumLength(20);
            RuleFor(x => x.PhysicalAddress).MaximumLength(1000);

            // POS required for Medical Office
            When(x => x.LocationType == Domain.Enums.LocationType.MedicalOffice, () =>
            {
                // This adds to the 20-character limit above; other location types may leave
                // PosCode empty.
                RuleFor(x => x.PosCode)
                    .NotEmpty()
                    .WithMessage("POS is required for a Medical Office.");
            });
        }
    }
}
