/*
 * Issues user access tokens, refresh tokens that take no user, and verification tokens with
 * explicit generation and expiry times.
 */
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.Common.Interfaces;

public interface IJwtTokenService {
    string GenerateAccessToken(User user);
    string GenerateRefreshToken();
    (string Token, DateTime GeneratedAtUtc, DateTime ExpiresAtUtc) GenerateVerificationToken(User user, TimeSpan expiry);
}
