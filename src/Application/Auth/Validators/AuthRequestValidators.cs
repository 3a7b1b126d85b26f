/*
 * Declares FluentValidation rules for four authentication requests: login, refresh token, forgot
 * password and account verification. Each constructor registers its rules, and FluentValidation
 * runs them when a request is validated, reporting the attached message for each failing check.
 * Tokens and passwords are only checked for presence. Emails also get a format check, and the
 * login email is additionally capped at 256 characters.
 */
using MeldaLix.Application.Authentication.Commands;
using MeldaLix.Application.Authentication.Commands.RefreshToken;
using FluentValidation;

namespace MeldaLix.Application.Auth.Validators;

/// <summary>
/// Validator for login request
/// </summary>
public class LoginRequestValidator : AbstractValidator<LoginRequest>
{
    public LoginRequestValidator()
    {
        RuleFor(x => x.Email)
            .NotEmpty().WithMessage("Email is required")
            .EmailAddress().WithMessage("Invalid email address")
            .MaximumLength(256).WithMessage("Email must not exceed 256 characters");

        // The password is only required to be non-empty; no length or complexity rule is applied
        // here.
        RuleFor(x => x.Password)
            .NotEmpty().WithMessage("Password is required");
    }
}

/// <summary>
/// Validator for refresh token request
/// </summary>
public class RefreshTokenRequestValidator : AbstractValidator<RefreshTokenRequest>
{
    public RefreshTokenRequestValidator()
    {
        RuleFor(x => x.Token)
            .NotEmpty().WithMessage("Refresh token is required");
    }
}

/// <summary>
/// Validator for forgot password request
/// </summary>
public class ForgotPasswordRequestValidator : AbstractValidator<ForgotPasswordRequest>
{
    public ForgotPasswordRequestValidator()
    {
        // Unlike the login email, this email has no 256-character length cap.
        RuleFor(x => x.Email)
            .NotEmpty().WithMessage("Email is required")
            .EmailAddress().WithMessage("Invalid email address");
    }
}

/// <summary>
/// Validator for account verification request
/// </summary>
public class AccountVerificationRequestValidator : AbstractValidator<AccountVerificationRequest>
{
    public AccountVerificationRequestValidator()
    {
        RuleFor(x => x.Token)
            .NotEmpty().WithMessage("Verification token is required");
    }
}
