/*
 * Checks the shape of an update request: required fields, length limits and enum ranges. The
 * database checks are left to the handler.
 */
using MeldaLix.Application.Common.Interfaces;
using FluentValidation;

namespace MeldaLix.Application.EntityProviders.Commands.UpdateEntityProvider;

public class UpdateEntityProviderCommandValidator : AbstractValidator<UpdateEntityProviderCommand>
{
    public UpdateEntityProviderCommandValidator()
    {
        RuleFor(x => x.Id).NotEmpty();
        // This runs per element: each ID must be a non-empty GUID, while the list itself may be
        // empty.
        RuleForEach(x => x.EntityIds).NotEmpty();
        RuleFor(x => x.ProviderName).NotEmpty().MaximumLength(500);
        RuleFor(x => x.Npi).NotEmpty().MaximumLength(20);
        RuleFor(x => x.Ssn).MaximumLength(20);
        RuleFor(x => x.Credential).IsInEnum();
        // A null specialty is allowed here. The credential rule in the handler decides whether one
        // is required.
        RuleFor(x => x.PrimarySpecialty).IsInEnum()
            .When(x => x.PrimarySpecialty.HasValue);
    }
}
