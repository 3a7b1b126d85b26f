/*
 * Exposes each concrete MediatR request of the Application assembly as POST /api/{name}, found by
 * simple type name ignoring case, parsed with the shared JsonOptions and sent through ISender.
 * Null or Unit replies become an empty 200, Ardalis results their own status, anything else a 200
 * with the value as JSON; the application's validation, not-found and access exceptions map to
 * 400, 404, 401 and 403.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Ardalis.Result.AspNetCore;
using MediatR;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Users.Commands.SetInitialPassword;
using MeldaLix.Web.Json;

namespace MeldaLix.Web.Endpoints;

/// <summary>
/// POST /api/{name}: the body is the MediatR request of that simple type name, sent as is.
/// </summary>
public static class RequestEndpoint
{
    /// <summary>
    /// Built once by reflection when the class is first used; two request types whose names differ
    /// only by case would make ToDictionary throw there.
    /// </summary>
    private static readonly Dictionary<string, Type> RequestTypes = typeof(MeldaLix.Application.DependencyInjection).Assembly
        .GetTypes()
        .Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(IBaseRequest).IsAssignableFrom(t))
        .ToDictionary(t => t.Name, StringComparer.OrdinalIgnoreCase);

    public static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter(), new Base64StreamConverter() }
    };

    public static IEndpointRouteBuilder MapRequestEndpoint(this IEndpointRouteBuilder app)
    {
        // Literal segments outrank route parameters, so the anonymous route below takes
        // SetInitialPasswordCommand while every other name needs a signed-in caller.
        app.MapPost("/api/{name}", HandleAsync).RequireAuthorization();
        // The invited user sets a first password from the mailed link before they can sign in.
        app.MapPost($"/api/{nameof(SetInitialPasswordCommand)}", (HttpRequest httpRequest, ISender sender, CancellationToken cancellationToken)
            => HandleAsync(nameof(SetInitialPasswordCommand), httpRequest, sender, cancellationToken)).AllowAnonymous();
        return app;
    }

    private static async Task<IResult> HandleAsync(string name, HttpRequest httpRequest, ISender sender, CancellationToken cancellationToken)
    {
        if (!RequestTypes.TryGetValue(name, out var requestType))
            return Results.NotFound(new { error = $"No request named '{name}'." });

        object? request;
        try
        {
            using var reader = new StreamReader(httpRequest.Body);
            var body = await reader.ReadToEndAsync(cancellationToken);
            request = JsonSerializer.Deserialize(string.IsNullOrWhiteSpace(body) ? "{}" : body, requestType, JsonOptions);
        }
        catch (JsonException ex)
        {
            return Results.BadRequest(new { error = ex.Message });
        }

        try
        {
            var response = await sender.Send(request!, cancellationToken);
            // The Ardalis IResult is written out in full beside ASP.NET's IResult; the dynamic
            // cast lets the ToMinimalApiResult overload be chosen for the runtime Result type,
            // since response is typed object.
            return response switch
            {
                null or Unit => Results.Ok(),
                Ardalis.Result.IResult => ResultExtensions.ToMinimalApiResult((dynamic)response),
                _ => Results.Ok(response)
            };
        }
        catch (ValidationException ex)
        {
            return Results.ValidationProblem(ex.Errors);
        }
        catch (NotFoundException ex)
        {
            return Results.NotFound(new { error = ex.Message });
        }
        catch (UnauthorizedAccessException)
        {
            return Results.Unauthorized();
        }
        catch (ForbiddenAccessException)
        {
            return Results.StatusCode(StatusCodes.Status403Forbidden);
        }
    }
}
