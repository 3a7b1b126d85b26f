/*
 * Carries the refresh token that a token refresh request submits.
 */
namespace MeldaLix.Application.Authentication.Commands.RefreshToken;

public record RefreshTokenRequest(string Token);
