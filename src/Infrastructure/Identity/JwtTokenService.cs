/*
 * Builds JWTs signed with HMAC-SHA256 from JwtSettings. Access tokens carry a user's id, email,
 * name, role and organization; verification tokens name only the user, a unique id and a purpose.
 * Refresh tokens are random strings, not JWTs. Both JWT kinds go through Write, which stamps
 * issuer, audience, not-before and expiry from TimeProvider's UTC time.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

namespace MeldaLix.Infrastructure.Identity;

public class JwtTokenService : IJwtTokenService
{
    /// <summary>
    /// Added to access tokens only when the user belongs to an organization.
    /// </summary>
    public const string OrganizationIdClaimType = "organization_id";
    private const string PurposeClaimType = "purpose";

    private readonly JwtSettings _settings;
    private readonly TimeProvider _timeProvider;

    public JwtTokenService(IOptions<JwtSettings> settings, TimeProvider timeProvider)
    {
        _settings = settings.Value;
        _timeProvider = timeProvider;
    }

    /// <summary>
    /// The key bytes are the UTF-8 encoding of the configured Key text, so the same text always
    /// yields the same signing key.
    /// </summary>
    public static SymmetricSecurityKey SigningKey(JwtSettings settings) => new(Encoding.UTF8.GetBytes(settings.Key));

    public string GenerateAccessToken(User user)
    {
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, user.Id.ToString()),
            new(ClaimTypes.Email, user.Email)
        };
        if (!string.IsNullOrEmpty(user.UserName))
            claims.Add(new Claim(ClaimTypes.Name, user.UserName));
        // The role entity's name wins over the Role text; with neither set, no role claim is
        // added.
        var role = user.RoleEntity?.Name ?? user.Role;
        if (!string.IsNullOrEmpty(role))
            claims.Add(new Claim(ClaimTypes.Role, role));
        if (user.OrganizationId.HasValue)
            claims.Add(new Claim(OrganizationIdClaimType, user.OrganizationId.Value.ToString()));

        var now = _timeProvider.GetUtcNow().UtcDateTime;
        // Valid from now until AccessTokenMinutes later; with the default 60, a token issued at
        // 10:00 expires at 11:00.
        return Write(claims, now, now.AddMinutes(_settings.AccessTokenMinutes));
    }

    /// <summary>
    /// 64 random bytes become 86 base64url characters with no padding.
    /// </summary>
    public string GenerateRefreshToken() => Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(64));

    /// <summary>
    /// A signed token naming the user, for e-mailed links; it is also stored so that it serves once.
    /// </summary>
    public (string Token, DateTime GeneratedAtUtc, DateTime ExpiresAtUtc) GenerateVerificationToken(User user, TimeSpan expiry)
    {
        var now = _timeProvider.GetUtcNow().UtcDateTime;
        var expires = now.Add(expiry);
        // Jti gives every token its own id even for the same user and instant, and the purpose
        // claim sets it apart from access tokens.
        var claims = new List<Claim>
        {
            new(JwtRegisteredClaimNames.Sub, user.Id.ToString()),
            new(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString("N")),
            new(PurposeClaimType, "verification")
        };
        return (Write(claims, now, expires), now, expires);
    }

    private string Write(IEnumerable<Claim> claims, DateTime now, DateTime expires)
    {
        var token = new JwtSecurityToken(
            _settings.Issuer,
            _settings.Audience,
            claims,
            now,
            expires,
            new SigningCredentials(SigningKey(_settings), SecurityAlgorithms.HmacSha256));
        // Serialized in compact header.payload.signature form.
        return new JwtSecurityTokenHandler().WriteToken(token);
    }
}
