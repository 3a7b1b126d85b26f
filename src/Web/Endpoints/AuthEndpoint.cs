/*
 * Dispatches anonymous sign-in calls by action name to IAuthenticationService and turns each
 * Ardalis result into an HTTP response with ToMinimalApiResult. Every body goes through ReadAsync,
 * which parses it with the shared RequestEndpoint.JsonOptions and then runs each registered
 * validator for the request type, so a body that fails validation does not reach the service.
 * Malformed JSON becomes a 400 with the parser's message and failed validation a validation
 * problem keyed by property. ReadAsync is internal so AuthenticatorEndpoint reads its bodies the
 * same way.
 */
using System.Text.Json;
using Ardalis.Result.AspNetCore;
using FluentValidation;
using MeldaLix.Application.Authentication.Commands;
using MeldaLix.Application.Authentication.Commands.RefreshToken;
using MeldaLix.Application.Authentication.Commands.Register;
using MeldaLix.Application.Authentication.Commands.ResendAccountVerificationEmail;
using MeldaLix.Application.Authentication.Commands.VerifyMfa;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Web.Endpoints;

/// <summary>
/// POST /api/auth/{action}, anonymous: action is the name of an IAuthenticationService method
/// without "Async", the body its request as JSON. Logout signs out the caller of the bearer token.
/// </summary>
public static class AuthEndpoint
{
    /// <summary>
    /// Body for the two actions whose service method takes a bare user id; with the Web JSON
    /// defaults it binds from a userId member.
    /// </summary>
    private record UserIdRequest(string UserId);

    public static IEndpointRouteBuilder MapAuthEndpoint(this IEndpointRouteBuilder app)
    {
        // The whole route is anonymous, so a logout without a token still reaches the handler;
        // that arm checks the id claim itself and answers 401 when it is absent or not a Guid.
        app.MapPost("/api/auth/{action}", HandleAsync).AllowAnonymous();
        return app;
    }

    private static async Task<IResult> HandleAsync(
        string action,
        HttpRequest httpRequest,
        IAuthenticationService auth,
        IUser user,
        IServiceProvider services,
        CancellationToken ct)
    {
        try
        {
            // Lowercasing makes the action case-insensitive, so Authenticate and authenticate
            // match the same arm; each arm reads the body only as its own request type.
            return action.ToLowerInvariant() switch
            {
                "authenticate" => (await auth.AuthenticateAsync(await ReadAsync<LoginRequest>(httpRequest, services, ct), ct)).ToMinimalApiResult(),
                "verifymfa" => (await auth.VerifyMfaAsync(await ReadAsync<MfaVerifyRequest>(httpRequest, services, ct), ct)).ToMinimalApiResult(),
                "verifymfaresetpasskey" => (await auth.VerifyMfaResetPasskeyAsync(await ReadAsync<MfaPasskeyVerifyRequest>(httpRequest, services, ct), ct)).ToMinimalApiResult(),
                "sendmfaemailotp" => (await auth.SendMfaEmailOtpAsync((await ReadAsync<UserIdRequest>(httpRequest, services, ct)).UserId, ct)).ToMinimalApiResult(),
                "enrollmfaviaemail" => (await auth.EnrollMfaViaEmailAsync((await ReadAsync<UserIdRequest>(httpRequest, services, ct)).UserId, ct)).ToMinimalApiResult(),
                "refreshtoken" => (await auth.RefreshTokenAsync(await ReadAsync<RefreshTokenRequest>(httpRequest, services, ct), ct)).ToMinimalApiResult(),
                "register" => (await auth.RegisterAsync(await ReadAsync<RegisterRequest>(httpRequest, services, ct), ct)).ToMinimalApiResult(),
                "resendaccountverificationemail" => (await auth.ResendAccountVerificationEmailAsync(await ReadAsync<ResendAccountVerificationEmailRequest>(httpRequest, services, ct), ct)).ToMinimalApiResult(),
                "verifyaccount" => (await auth.VerifyAccountAsync(await ReadAsync<AccountVerificationRequest>(httpRequest, services, ct), ct)).ToMinimalApiResult(),
                "sendresetpasswordemail" => (await auth.SendResetPasswordEmailAsync(await ReadAsync<ForgotPasswordRequest>(httpRequest, services, ct), ct)).ToMinimalApiResult(),
                "resetpassword" => (await auth.ResetPasswordAsync(await ReadAsync<ResetPasswordRequest>(httpRequest, services, ct), ct)).ToMinimalApiResult(),
                "logout" => Guid.TryParse(user.Id, out var userId)
                    ? (await auth.LogoutAsync(userId, ct)).ToMinimalApiResult()
                    : Results.Unauthorized(),
                _ => Results.NotFound(new { error = $"No sign-in action named '{action}'." })
            };
        }
        catch (JsonException ex)
        {
            return Results.BadRequest(new { error = ex.Message });
        }
        catch (ValidationException ex)
        {
            // Failures are grouped by property, so two messages for Email become one Email entry
            // holding both.
            return Results.ValidationProblem(ex.Errors
                .GroupBy(e => e.PropertyName, e => e.ErrorMessage)
                .ToDictionary(g => g.Key, g => g.ToArray()));
        }
    }

    /// <summary>
    /// Reads the body as T and runs the validators of T on it (Auth/Validators).
    /// </summary>
    internal static async Task<T> ReadAsync<T>(HttpRequest httpRequest, IServiceProvider services, CancellationToken ct)
    {
        using var reader = new StreamReader(httpRequest.Body);
        var body = await reader.ReadToEndAsync(ct);
        // A blank body is read as an empty object, so a request type whose members all have
        // defaults still binds instead of the parser throwing on empty input.
        var request = JsonSerializer.Deserialize<T>(string.IsNullOrWhiteSpace(body) ? "{}" : body, RequestEndpoint.JsonOptions)!;

        // Validators run in turn and the first failing one throws FluentValidation's
        // ValidationException, so later ones are skipped; a type with no validator is returned as
        // parsed.
        foreach (var validator in services.GetServices<IValidator<T>>())
            await validator.ValidateAndThrowAsync(request, ct);
        return request;
    }
}
