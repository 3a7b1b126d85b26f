/*
 * Declares field rules for the create-provider command: each entity id non-default, capped text
 * lengths, and defined enum values.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using FluentValidation;

namespace MeldaLix.Application.EntityProviders.Commands.CreateEntityProvider;

public class CreateEntityProviderCommandValidator : AbstractValidator<CreateEntityProviderCommand>
{
    public CreateEntityProviderCommandValidator()
    {
        // Each id must differ from Guid.Empty; an empty list passes, since only its items are
        // checked.
        RuleForEach(x => x.EntityIds).NotEmpty();
        RuleFor(x => x.ProviderName).NotEmpty().MaximumLength(500);
        RuleFor(x => x.Npi).NotEmpty().MaximumLength(20);
        RuleFor(x => x.Ssn).MaximumLength(20);
        RuleFor(x => x.Credential).IsInEnum();
        // Null is allowed here; the handler decides per credential whether a specialty is
        // required.
        RuleFor(x => x.PrimarySpecialty).IsInEnum()
            .When(x => x.PrimarySpecialty.HasValue);
    }
}
