/*
 * Rejects a blank token, a new password shorter than six characters, or a confirmation that
 * differs.
 */
using FluentValidation;

namespace MeldaLix.Application.Users.Commands.SetInitialPassword;

public class SetInitialPasswordCommandValidator : AbstractValidator<SetInitialPasswordCommand>
{
    public SetInitialPasswordCommandValidator()
    {
        RuleFor(c => c.Token).NotEmpty();
        // Length counts untrimmed characters, so "  abcd  " passes here, but the handler trims it
        // to four characters and rejects it.
        RuleFor(c => c.NewPassword).NotEmpty().MinimumLength(6);
        RuleFor(c => c.ConfirmPassword)
            .NotEmpty()
            .Equal(c => c.NewPassword)
            .WithMessage("Password and confirmation password do not match.");
    }
}
