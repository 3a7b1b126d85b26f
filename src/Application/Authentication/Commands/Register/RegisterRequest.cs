/*
 * Carries the user name, e-mail and password for a new registration.
 */
namespace MeldaLix.Application.Authentication.Commands.Register;

public record RegisterRequest(string UserName, string Email, string Password);
