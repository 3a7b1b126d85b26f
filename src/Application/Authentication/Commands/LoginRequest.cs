/*
 * Carries the e-mail and password that a sign-in request submits.
 */
namespace MeldaLix.Application.Authentication.Commands;

public record LoginRequest(string Email, string Password);
