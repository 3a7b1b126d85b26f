/*
 * Returns a generated reset passkey together with the time it expires.
 */
namespace MeldaLix.Application.Authentication.Models.Authenticator;

public record GenerateResetPasskeyResponse(string Passkey, DateTime ExpiresAt);
