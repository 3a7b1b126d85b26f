/*
 * Declares the rules for the update command: required fields, length caps, enum range checks, and
 * requirements that depend on the entity type. The StateLicensedFacility and Other detail fields
 * are required only for their own type, but their length caps apply to every request. The handler
 * later discards those fields for other types.
 */
using MeldaLix.Domain.Enums;
using FluentValidation;

namespace MeldaLix.Application.Entities.Commands.UpdateEntity;

public class UpdateEntityCommandValidator : AbstractValidator<UpdateEntityCommand>
{
    public UpdateEntityCommandValidator()
    {
        RuleFor(x => x.Id)
            .NotEmpty();

        RuleFor(x => x.LegalName)
            .NotEmpty()
            .MaximumLength(500);

        RuleFor(x => x.Dba)
            .MaximumLength(500);

        // Lengths are measured before the handler trims, so surrounding spaces count toward the
        // 10-character cap.
        RuleFor(x => x.GroupNpi)
            .NotEmpty()
            .MaximumLength(10);

        RuleFor(x => x.TaxId)
            .NotEmpty()
            .MaximumLength(50);

        RuleFor(x => x.Type)
            .IsInEnum();

        // Each element is checked separately. A null Specialties list produces no errors, which
        // matches the handler's fallback to an empty list.
        RuleForEach(x => x.Specialties)
            .IsInEnum();

        When(x => x.Type == EntityType.StateLicensedFacility, () =>
        {
            RuleFor(x => x.StateLicensedFacilityType)
                .NotEmpty();
        });

        RuleFor(x => x.StateLicensedFacilityType)
            .MaximumLength(200);

        When(x => x.Type == EntityType.Other, () =>
        {
            RuleFor(x => x.OtherTypeDescription)
                .NotEmpty();
        });

        RuleFor(x => x.OtherTypeDescription)
            .MaximumLength(200);

        RuleFor(x => x.ContactName)
            .MaximumLength(200);

        RuleFor(x => x.ContactRole)
            .MaximumLength(200);

        // Format is checked only when the email has non-whitespace content, so an empty or blank
        // email passes and is later stored trimmed.
        When(x => !string.IsNullOrWhiteSpace(x.ContactEmail), () =>
        {
            RuleFor(x => x.ContactEmail)
                .MaximumLength(256)
                .EmailAddress(FluentValidation.Validators.EmailValidationMode.AspNetCoreCompatible);
        });

        RuleFor(x => x.ContactPhone)
            .MaximumLength(50);

        RuleFor(x => x.Status)
            .IsInEnum();
    }
}
