/*
 * Defines FluentValidation rules for a CreateFacilityCommand: name, type and entity are required,
 * and text fields have length limits.
 */
using FluentValidation;

namespace MeldaLix.Application.Facilities.Commands.CreateFacility;

public class CreateFacilityCommandValidator : AbstractValidator<CreateFacilityCommand>
{
    public CreateFacilityCommandValidator()
    {
        // NotEmpty rejects null, empty and whitespace-only names; a 501-character name fails the
        // length rule.
        RuleFor(c => c.Name)
            .NotEmpty()
            .MaximumLength(500);

        RuleFor(c => c.FacilityType)
            .NotEmpty()
            .MaximumLength(100);

        // Optional fields are length-checked only when present, so null passes.
        RuleFor(c => c.AddressLine1)
            .MaximumLength(500)
            .When(c => c.AddressLine1 != null);

        RuleFor(c => c.AddressLine2)
            .MaximumLength(500)
            .When(c => c.AddressLine2 != null);

        RuleFor(c => c.ZipCode)
            .MaximumLength(20)
            .When(c => c.ZipCode != null);

        // NotEmpty rejects null or the type's default value.
        RuleFor(c => c.EntityId)
            .NotEmpty();

        RuleFor(c => c.PosCode)
            .MaximumLength(20)
            .When(c => c.PosCode != null);
    }
}
