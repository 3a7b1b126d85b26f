/*
 * Registers bearer-token authentication from the Jwt configuration section and adds a session
 * check to each validated request. Once a token passes the issuer, audience, signature and
 * lifetime checks, CheckSessionAsync reads the user id and fetches the inactivity timeout. It then
 * has the last-access service check and refresh the session, and any result but Allowed fails
 * authentication.
 */
using System.Security.Claims;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Infrastructure.Identity;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;

namespace MeldaLix.Web.Authentication;

/// <summary>
/// Bearer tokens from sign-in. A valid token still fails when its user's session has ended
/// (logout) or has been inactive past the timeout, so the call gets 401.
/// </summary>
public static class JwtSignIn
{
    public static IServiceCollection AddJwtSignIn(this IServiceCollection services, IConfiguration configuration)
    {
        var settings = configuration.GetSection(JwtSettings.SectionName).Get<JwtSettings>()
            ?? throw new InvalidOperationException("The Jwt settings are missing.");

        services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
            .AddJwtBearer(options =>
            {
                // ClockSkew allows 30 seconds of clock difference in lifetime checks, instead of
                // the library's five-minute default.
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidIssuer = settings.Issuer,
                    ValidAudience = settings.Audience,
                    IssuerSigningKey = JwtTokenService.SigningKey(settings),
                    ClockSkew = TimeSpan.FromSeconds(30)
                };
                options.Events = new JwtBearerEvents { OnTokenValidated = CheckSessionAsync };
            });
        services.AddAuthorization();
        return services;
    }

    private static async Task CheckSessionAsync(TokenValidatedContext context)
    {
        if (!Guid.TryParse(context.Principal?.FindFirstValue(ClaimTypes.NameIdentifier), out var userId))
        {
            context.Fail("The token names no user.");
            return;
        }

        // Services come from the request scope. The timeout is read first because the check takes
        // it as input.
        var services = context.HttpContext.RequestServices;
        var timeout = await services.GetRequiredService<ISessionSettingsService>()
            .GetInactivityTimeoutMinutesAsync(userId, context.HttpContext.RequestAborted);
        var result = await services.GetRequiredService<IUserLastAccessService>()
            .CheckAndUpdateLastAccessAsync(userId, timeout, context.HttpContext.RequestAborted);
        // The message carries the result name, for example 'Session Expired.' or 'Session
        // UserNotFound.'.
        if (result != InactivityCheckResult.Allowed)
            context.Fail($"Session {result}.");
    }
}
