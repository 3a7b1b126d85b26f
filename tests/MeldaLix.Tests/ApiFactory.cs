using System.Net.Http.Json;
using System.Text.Json;
using MeldaLix.Infrastructure.Data;
using MeldaLix.Web.Endpoints;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace MeldaLix.Tests;

/// <summary>
/// The real program on a database of its own, made fresh for the run and dropped at its end.
/// </summary>
public class ApiFactory : WebApplicationFactory<Program>, IAsyncLifetime
{
    private readonly string _database = $"meldalix_test_{Guid.NewGuid():N}";

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.ConfigureAppConfiguration((_, config) =>
        {
            var connectionString = new ConfigurationBuilder()
                .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
                .Build()
                .GetConnectionString("DefaultConnection");
            config.AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:DefaultConnection"] = new NpgsqlConnectionStringBuilder(connectionString) { Database = _database }.ConnectionString
            });
        });
    }

    public Task InitializeAsync() => Task.CompletedTask;

    async Task IAsyncLifetime.DisposeAsync()
    {
        using (var scope = Services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Database.EnsureDeletedAsync();
        }
        await base.DisposeAsync();
    }

    /// <summary>Posts the request of the given name as a client would.</summary>
    public Task<HttpResponseMessage> PostAsync(string name, object? body = null, HttpClient? client = null)
    {
        return (client ?? CreateClient()).PostAsJsonAsync($"/api/{name}", body ?? new { }, RequestEndpoint.JsonOptions);
    }

    public static async Task<T> ReadAsync<T>(HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"{(int)response.StatusCode}: {text}");
        return JsonSerializer.Deserialize<T>(text, RequestEndpoint.JsonOptions)!;
    }
}

[CollectionDefinition(Name)]
public class ApiCollection : ICollectionFixture<ApiFactory>
{
    public const string Name = "api";
}
