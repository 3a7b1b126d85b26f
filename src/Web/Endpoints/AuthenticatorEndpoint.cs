/*
 * Dispatches signed-in calls by action name to IAuthenticatorService, reading every body through
 * AuthEndpoint.ReadAsync so it is parsed with the same JSON options and checked by the same
 * registered validators as the sign-in calls. Where a service method takes plain values, a local
 * record carries them and the handler unpacks its fields into the call. Only malformed JSON is
 * mapped here, to a 400; an unknown action gets a 404.
 */
using System.Text.Json;
using Ardalis.Result.AspNetCore;
using MeldaLix.Application.Authentication.Models.Authenticator;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Web.Endpoints;

/// <summary>
/// POST /api/authenticator/{action} for a signed-in caller: action is the name of an
/// IAuthenticatorService method without "Async", the body its request as JSON (a small record below
/// where the method takes plain values); the service records the caller as the one who performs the change.
/// </summary>
public static class AuthenticatorEndpoint
{
    /// <summary>
    /// A body without reason binds with Reason null; a missing userId or enabled falls back to
    /// Guid.Empty or false.
    /// </summary>
    private record MfaEnforcementRequest(Guid UserId, bool Enabled, string? Reason = null);

    private record ResetPasskeyRequest(Guid UserId, string? Reason = null);

    public static IEndpointRouteBuilder MapAuthenticatorEndpoint(this IEndpointRouteBuilder app)
    {
        app.MapPost("/api/authenticator/{action}", HandleAsync).RequireAuthorization();
        return app;
    }

    private static async Task<IResult> HandleAsync(
        string action,
        HttpRequest httpRequest,
        IAuthenticatorService authenticator,
        IServiceProvider services,
        CancellationToken ct)
    {
        try
        {
            // Lowercased, so action names match regardless of case.
            switch (action.ToLowerInvariant())
            {
                case "getauthenticatorkey":
                    return (await authenticator.GetAuthenticatorKeyAsync(await AuthEndpoint.ReadAsync<ProfileUserIdRequest>(httpRequest, services, ct), ct)).ToMinimalApiResult();
                case "addauthenticator":
                    return (await authenticator.AddAuthenticatorAsync(await AuthEndpoint.ReadAsync<CreateMfaAuthTokenRequest>(httpRequest, services, ct), ct)).ToMinimalApiResult();
                case "removeauthenticator":
                    return (await authenticator.RemoveAuthenticatorAsync(await AuthEndpoint.ReadAsync<ProfileUserIdRequest>(httpRequest, services, ct), ct)).ToMinimalApiResult();
                case "setadminmfaenforcement":
                    // Variables declared in one case share the switch block's scope, hence the
                    // distinct names enforcement and passkey.
                    var enforcement = await AuthEndpoint.ReadAsync<MfaEnforcementRequest>(httpRequest, services, ct);
                    return (await authenticator.SetAdminMfaEnforcementAsync(enforcement.UserId, enforcement.Enabled, reason: enforcement.Reason, cancellationToken: ct)).ToMinimalApiResult();
                case "generateresetpasskey":
                    var passkey = await AuthEndpoint.ReadAsync<ResetPasskeyRequest>(httpRequest, services, ct);
                    return (await authenticator.GenerateResetPasskeyAsync(passkey.UserId, reason: passkey.Reason, cancellationToken: ct)).ToMinimalApiResult();
                case "getmfaauditlogs":
                    // This method takes the id alone, so only UserId of the parsed body is passed
                    // on.
                    return (await authenticator.GetMfaAuditLogsAsync((await AuthEndpoint.ReadAsync<ProfileUserIdRequest>(httpRequest, services, ct)).UserId, ct)).ToMinimalApiResult();
                default:
                    return Results.NotFound(new { error = $"No authenticator action named '{action}'." });
            }
        }
        catch (JsonException ex)
        {
            return Results.BadRequest(new { error = ex.Message });
        }
    }
}
