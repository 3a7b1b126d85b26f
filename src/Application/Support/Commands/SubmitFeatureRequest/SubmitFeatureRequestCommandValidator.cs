/*
 * Declares FluentValidation rules for a feature request. Title, ContactEmail, Description and
 * ProblemStatement must be non-empty, and some also have length or email-format limits.
 */
using FluentValidation;

namespace MeldaLix.Application.Support.Commands.SubmitFeatureRequest;

public class SubmitFeatureRequestCommandValidator : AbstractValidator<SubmitFeatureRequestCommand>
{
    public SubmitFeatureRequestCommandValidator()
    {
        RuleFor(c => c.Title)
            .NotEmpty()
            .MaximumLength(120);

        RuleFor(c => c.ContactEmail)
            .NotEmpty()
            .EmailAddress()
            .MaximumLength(256);

        // A 9-character description is rejected; a 10-character one passes.
        RuleFor(c => c.Description)
            .NotEmpty()
            .MinimumLength(10);

        RuleFor(c => c.ProblemStatement)
            .NotEmpty();
    }
}
