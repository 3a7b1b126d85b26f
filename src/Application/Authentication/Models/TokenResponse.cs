namespace MeldaLix.Application.Authentication.Models;

/// <summary>
/// Either the tokens of a completed sign-in, or RequiresMfa with the UserId to verify the e-mailed
/// code for (and no tokens).
/// </summary>
public record TokenResponse(
    string? AccessToken,
    string? RefreshToken,
    DateTime? ExpiresAt,
    bool RequiresMfa = false,
    Guid? UserId = null);
