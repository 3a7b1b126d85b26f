namespace MeldaLix.Application.Authentication.Models.Authenticator;

/// <summary>
/// Enrols an authenticator app: the code it shows proves the shared key was taken over.
/// </summary>
public record CreateMfaAuthTokenRequest(Guid UserId, string Code);
