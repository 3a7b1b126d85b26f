/*
 * Rules for the update command: Id, Code, Description and Version must all be non-empty, so unlike
 * creation, Version is required. Code and Version allow 20 characters, Description 500.
 */
using FluentValidation;

namespace MeldaLix.Application.IcdCodes.Commands.UpdateIcdCode;

public class UpdateIcdCodeCommandValidator : AbstractValidator<UpdateIcdCodeCommand>
{
    public UpdateIcdCodeCommandValidator()
    {
        RuleFor(v => v.Id)
            .NotEmpty();
        RuleFor(v => v.Code)
            .NotEmpty()
            .MaximumLength(20);
        RuleFor(v => v.Description)
            .NotEmpty()
            .MaximumLength(500);
        RuleFor(v => v.Version)
            .NotEmpty()
            .MaximumLength(20);
    }
}
