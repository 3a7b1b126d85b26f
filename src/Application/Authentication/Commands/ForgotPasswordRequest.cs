/*
 * Carries the e-mail address whose password reset is being requested.
 */
namespace MeldaLix.Application.Authentication.Commands;

public record ForgotPasswordRequest(string Email);
