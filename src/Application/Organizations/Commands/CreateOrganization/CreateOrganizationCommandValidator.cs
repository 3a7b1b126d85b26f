/*
 * Rejects a new organization whose Name is empty, whitespace only or longer than 200 characters.
 */
using FluentValidation;

namespace MeldaLix.Application.Organizations.Commands.CreateOrganization;

public class CreateOrganizationCommandValidator : AbstractValidator<CreateOrganizationCommand>
{
    public CreateOrganizationCommandValidator()
    {
        RuleFor(c => c.Name)
            .NotEmpty()
            .MaximumLength(200);
    }
}
