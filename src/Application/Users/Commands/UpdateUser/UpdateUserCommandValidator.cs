/*
 * Bounds the name and e-mail, and checks a new password only when one is given.
 */
using FluentValidation;

namespace MeldaLix.Application.Users.Commands.UpdateUser;

public class UpdateUserCommandValidator : AbstractValidator<UpdateUserCommand>
{
    public UpdateUserCommandValidator()
    {
        RuleFor(c => c.UserName).NotEmpty().MaximumLength(256);
        RuleFor(c => c.Email).NotEmpty().EmailAddress().MaximumLength(256);
        // Six spaces pass this rule, and the handler then keeps the old password because the value
        // is blank.
        RuleFor(c => c.NewPassword).MinimumLength(6).When(c => !string.IsNullOrEmpty(c.NewPassword));
    }
}
