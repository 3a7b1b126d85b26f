/*
 * Declares the input rules for creating an entity: required identifiers, length caps, enum range
 * checks, and fields that become required only for certain types. Lengths are measured on the raw
 * values, before the handler trims them.
 */
using MeldaLix.Domain.Enums;
using FluentValidation;

namespace MeldaLix.Application.Entities.Commands.CreateEntity;

public class CreateEntityCommandValidator : AbstractValidator<CreateEntityCommand>
{
    public CreateEntityCommandValidator()
    {
        RuleFor(x => x.LegalName)
            .NotEmpty()
            .MaximumLength(500);

        RuleFor(x => x.Dba)
            .MaximumLength(500);

        // Counted before trimming, so " 1234567890 " (12 characters) fails even though the handler
        // would store only 10.
        RuleFor(x => x.GroupNpi)
            .NotEmpty()
            .MaximumLength(10);

        RuleFor(x => x.TaxId)
            .NotEmpty()
            .MaximumLength(50);

        RuleFor(x => x.Type)
            .IsInEnum();

        // Specialties are checked for any Type, though the handler keeps them only for
        // MedicalPractice.
        RuleForEach(x => x.Specialties!)
            .IsInEnum();

        RuleFor(x => x.StateLicensedFacilityType)
            .MaximumLength(200);

        RuleFor(x => x.OtherTypeDescription)
            .MaximumLength(200);

        RuleFor(x => x.ContactName)
            .MaximumLength(200);

        RuleFor(x => x.ContactRole)
            .MaximumLength(200);

        // The When covers both checks in this chain, so a null, empty or blank email passes.
        RuleFor(x => x.ContactEmail)
            .MaximumLength(256)
            .EmailAddress()
            .When(x => !string.IsNullOrWhiteSpace(x.ContactEmail));

        RuleFor(x => x.ContactPhone)
            .MaximumLength(50);

        RuleFor(x => x.Status)
            .IsInEnum();

        When(x => x.Type == EntityType.StateLicensedFacility, () =>
        {
            RuleFor(x => x.StateLicensedFacilityType)
                .NotEmpty();
        });

        When(x => x.Type == EntityType.Other, () =>
        {
            RuleFor(x => x.OtherTypeDescription)
                .NotEmpty();
        });
    }
}
