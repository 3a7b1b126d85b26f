/*
 * Carries the token that an account verification request submits.
 */
namespace MeldaLix.Application.Authentication.Commands;

public record AccountVerificationRequest(string Token);
