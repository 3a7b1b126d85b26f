using FluentValidation;

namespace MeldaLix.Application.Users.Commands.CreateUser;

/// <summary>
/// Format and length checks only. Email uniqueness and the existence of the organization and role
/// are checked in the handler.
/// </summary>
public class CreateUserCommandValidator : AbstractValidator<CreateUserCommand>
{
    public CreateUserCommandValidator()
    {
        RuleFor(c => c.UserName)
            .NotEmpty()
            .MaximumLength(256);

        RuleFor(c => c.Email)
            .NotEmpty()
            .EmailAddress()
            .MaximumLength(256);

        // Only validate password when one was supplied. A missing password means
        // the user is in the invite flow (set their own password via the invite link).
        RuleFor(c => c.Password)
            .MinimumLength(6)
                .When(c => !string.IsNullOrEmpty(c.Password));
    }
}
