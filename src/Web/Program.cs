/*
 * Builds and runs the web host: registers services and per-request user and tenant context,
 * initialises the database before serving, then applies authentication and maps the three endpoint
 * groups.
 */
using MeldaLix.Application;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Infrastructure;
using MeldaLix.Infrastructure.Data;
using MeldaLix.Web.Authentication;
using MeldaLix.Web.Endpoints;
using MeldaLix.Web.Services;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddApplication();
builder.Services.AddInfrastructure(builder.Configuration);
builder.Services.AddHttpContextAccessor();
builder.Services.ConfigureHttpJsonOptions(options =>
{
    // Responses then write enums as strings and streams as base64, matching how requests are read.
    foreach (var converter in RequestEndpoint.JsonOptions.Converters)
        options.SerializerOptions.Converters.Add(converter);
});
builder.Services.AddScoped<IUser, CurrentUser>();
builder.Services.AddScoped<ITenantContext, TenantContext>();
builder.Services.AddJwtSignIn(builder.Configuration);

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    await scope.ServiceProvider.GetRequiredService<ApplicationDbContextInitialiser>().InitialiseAsync();
}

app.UseAuthentication();
app.UseAuthorization();

app.MapAuthEndpoint();
app.MapAuthenticatorEndpoint();
app.MapRequestEndpoint();

app.Run();

public partial class Program
{
}
