namespace MeldaLix.Application.Authentication.Models.Authenticator;

/// <summary>
/// The shared key for an authenticator app, as text and as the URI a QR code carries.
/// </summary>
public record MfaAuthenticatorTokenResponse(string SharedKey, string AuthenticatorUri);
