using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MeldaLix.Infrastructure.Data;
using MeldaLix.Web.Endpoints;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace MeldaLix.Tests;

/// <summary>
/// The real program on a database of its own, made fresh for the run and dropped at its end.
/// Calls go out signed in as the SuperAdmin that the start makes for an empty database, unless another client is given; mail
/// lands in a pickup folder of the run's own.
/// </summary>
public class ApiFactory : WebApplicationFactory<Program>, IAsyncLifetime
{
    private readonly string _database = $"meldalix_test_{Guid.NewGuid():N}";
    private readonly Lazy<Task<HttpClient>> _adminClient;

    public ApiFactory()
    {
        _adminClient = new Lazy<Task<HttpClient>>(async () =>
        {
            var firstUser = Services.GetRequiredService<IConfiguration>().GetSection("FirstUser");
            return await SignInAsync(firstUser["Email"]!, firstUser["Password"]!);
        });
    }

    public string MailDirectory { get; } = Path.Combine(Path.GetTempPath(), $"meldalix_mail_{Guid.NewGuid():N}");

    public string StorageDirectory { get; } = Path.Combine(Path.GetTempPath(), $"meldalix_storage_{Guid.NewGuid():N}");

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
                ["ConnectionStrings:DefaultConnection"] = new NpgsqlConnectionStringBuilder(connectionString) { Database = _database }.ConnectionString,
                ["EmailSettings:PickupDirectory"] = MailDirectory,
                ["Storage:RootPath"] = StorageDirectory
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
        foreach (var directory in new[] { MailDirectory, StorageDirectory }.Where(Directory.Exists))
            Directory.Delete(directory, true);
    }

    /// <summary>Posts the request of the given name as a client would, by default signed in as the SuperAdmin.</summary>
    public async Task<HttpResponseMessage> PostAsync(string name, object? body = null, HttpClient? client = null)
    {
        return await (client ?? await _adminClient.Value).PostAsJsonAsync($"/api/{name}", body ?? new { }, RequestEndpoint.JsonOptions);
    }

    /// <summary>Posts to POST /api/auth/{action}, anonymously unless a client is given.</summary>
    public Task<HttpResponseMessage> PostAuthAsync(string action, object body, HttpClient? client = null)
    {
        return (client ?? CreateClient()).PostAsJsonAsync($"/api/auth/{action}", body, RequestEndpoint.JsonOptions);
    }

    /// <summary>A client carrying the access token of a password sign-in.</summary>
    public async Task<HttpClient> SignInAsync(string email, string password)
    {
        var tokens = await ReadAsync<JsonElement>(await PostAuthAsync("Authenticate", new { email, password }));
        return ClientWithToken(tokens.GetProperty("accessToken").GetString()!);
    }

    public HttpClient ClientWithToken(string accessToken)
    {
        var client = CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        return client;
    }

    /// <summary>Writes an active user straight into the database, with the named role if any, and their organization if missing.</summary>
    public Task<Guid> CreateUserAsync(string email, string password, string? role = null, Action<User>? setUp = null)
    {
        return WithDbAsync(async db =>
        {
            var roleEntity = role == null ? null : await db.Roles.SingleAsync(r => r.Name == role);
            var user = new User
            {
                Id = Guid.NewGuid(),
                UserName = email,
                Email = email,
                HashedPassword = Services.GetRequiredService<IPasswordHasher>().Hash(password),
                Status = UserStatus.Active,
                RoleId = roleEntity?.Id,
                Role = roleEntity?.Name
            };
            setUp?.Invoke(user);
            // A user's organization must exist; one named only by its id is made here.
            if (user.OrganizationId is { } organizationId && !await db.Organizations.AnyAsync(o => o.Id == organizationId))
                db.Organizations.Add(new Organization { Id = organizationId, Name = $"Organization {organizationId:N}", IsActive = true });
            db.Users.Add(user);
            await db.SaveChangesAsync();
            return user.Id;
        });
    }

    public async Task<T> WithDbAsync<T>(Func<ApplicationDbContext, Task<T>> work)
    {
        using var scope = Services.CreateScope();
        return await work(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>());
    }

    /// <summary>The body of the newest mail to the address whose subject holds the given text.</summary>
    public string ReadMail(string to, string subject)
    {
        return Directory.GetFiles(MailDirectory, "*.eml")
            .Select(f => (File: f, Text: File.ReadAllText(f)))
            .Where(m => m.Text.Contains($"To: {to}") && m.Text.Contains($"Subject: {subject}"))
            .OrderByDescending(m => File.GetLastWriteTimeUtc(m.File))
            .Select(m => m.Text)
            .First();
    }

    /// <summary>The ids of six pages of five rows of a list, read one page after another as a grid does.</summary>
    public async Task<List<Guid>> PageIdsAsync(string name, Func<int, object> page, HttpClient? client = null)
    {
        var ids = new List<Guid>();
        for (var number = 1; number <= 6; number++)
            ids.AddRange((await ReadAsync<JsonElement>(await PostAsync(name, page(number), client))).GetProperty("items").EnumerateArray().Select(i => i.GetProperty("id").GetGuid()));
        return ids;
    }

    public async Task<JsonElement> ProcessingStatusAsync(Guid sessionId)
        => await ReadAsync<JsonElement>(await PostAsync("GetArAnalysisProcessingStatusQuery", new { sessionId }));

    /// <summary>Polls the A/R session's processing status until it reaches the status (and stage, and condition), or fails.</summary>
    public async Task<JsonElement> WaitForSessionAsync(Guid sessionId, string sessionStatus, string? currentStage = null, Func<JsonElement, bool>? until = null)
    {
        for (var i = 0; i < 150; i++)
        {
            var status = await ProcessingStatusAsync(sessionId);
            var reached = status.GetProperty("sessionStatus").GetString();
            if (reached == "Failed")
                throw new Exception((await ReadAsync<JsonElement>(await PostAsync("GetSessionLogQuery", new { sessionId }))).ToString());
            if (reached == sessionStatus && (currentStage == null || status.GetProperty("currentStage").GetString() == currentStage) && (until == null || until(status)))
                return status;
            await Task.Delay(100);
        }
        throw new TimeoutException($"Session {sessionId} did not reach {sessionStatus} {currentStage}.");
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
