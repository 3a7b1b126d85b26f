/*
 * Integration tests that post requests to the running program through the shared ApiFactory,
 * signed in as its SuperAdmin unless a client is given, and check status codes, returned JSON,
 * database rows and written mail. They cover role permissions, per-organization security settings,
 * audit logs, column preferences, support and feature mail, and lookups. All tests share one
 * database, so each uses its own emails and search terms and checks subsets or single filtered
 * rows instead of whole tables.
 */
using System.Net;
using System.Text.Json;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Tests;

/// <summary>
/// Joining the collection gives every test the one ApiFactory, and xUnit does not run tests of one
/// collection in parallel.
/// </summary>
[Collection(ApiCollection.Name)]
public class AccountSettingsTests
{
    private readonly ApiFactory _api;

    public AccountSettingsTests(ApiFactory api)
    {
        _api = api;
    }

    [Fact]
    public async Task A_roles_permissions_start_as_view_only_defaults_and_are_replaced()
    {
        // A page size of 100 keeps all roles on one page; Subset lets other roles exist besides
        // the three seeded names.
        var roles = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetRolesQuery", new { pageSize = 100 }));
        Assert.Subset(roles.GetProperty("items").EnumerateArray().Select(r => r.GetProperty("name").GetString()).ToHashSet(),
            new HashSet<string?> { "Admin", "SuperAdmin", "User" });
        var roleId = await UserTests.RoleIdAsync(_api, "Admin");
        var modules = (await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetModulesLookupQuery"))).EnumerateArray().ToList();

        var defaults = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetPermissionsByRoleIdQuery", new { roleId }));
        Assert.Equal(modules.Count, defaults.GetArrayLength());
        // Before any update each module has a default entry that can view but not create.
        Assert.All(defaults.EnumerateArray(), p => Assert.True(p.GetProperty("canView").GetBoolean() && !p.GetProperty("canCreate").GetBoolean()));
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("GetPermissionsByRoleIdQuery", new { roleId = Guid.NewGuid() })).StatusCode);

        var module = modules[0].GetProperty("id").GetGuid();
        // The permission is an anonymous object, so the with expressions below copy it changing
        // one member each.
        var permission = new { moduleId = module, canView = true, canCreate = true, canUpdate = true, canDelete = false, visibilityLevel = "Organization" };
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("UpdateRolePermissionsCommand", new { roleId, permissions = new[] { permission } })).StatusCode);
        // Everyone is not among the visibility levels listed by the lookup test (Team, Individual,
        // Organization), so the command is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAsync("UpdateRolePermissionsCommand", new { roleId, permissions = new[] { permission with { visibilityLevel = "Everyone" } } })).StatusCode);
        // An unknown module is a 400, while an unknown role on the next line is a 404.
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAsync("UpdateRolePermissionsCommand", new { roleId, permissions = new[] { permission with { moduleId = Guid.NewGuid() } } })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("UpdateRolePermissionsCommand", new { roleId = Guid.NewGuid(), permissions = new[] { permission } })).StatusCode);

        var detail = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetRoleDetailQuery", new { id = roleId }));
        // Single shows the update replaced the role's permissions: only the one posted entry
        // remains, reported with its module's name.
        var saved = Assert.Single(detail.GetProperty("permissions").EnumerateArray());
        Assert.Equal(modules[0].GetProperty("name").GetString(), saved.GetProperty("moduleName").GetString());
        Assert.True(saved.GetProperty("canCreate").GetBoolean());
        Assert.Equal("Organization", saved.GetProperty("visibilityLevel").GetString());
    }

    [Fact]
    public async Task Security_settings_are_saved_per_organization_and_set_the_inactivity_timeout()
    {
        var admin = await UserTests.AdminAsync(_api);
        var organizationId = admin.OrganizationId!.Value;
        // A random organization has no saved settings, so the query is expected to return the
        // defaults, 30 minutes.
        var defaults = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetSecuritySettingsQuery", new { organizationId = Guid.NewGuid() }));
        Assert.Equal(30, defaults.GetProperty("inactivityTimeoutMinutes").GetInt32());

        // The user belongs to the admin's organization, so the settings saved below apply to them.
        var userId = await _api.CreateUserAsync("idle-org@example.com", "secret1", "User", u => u.OrganizationId = organizationId);
        var client = await _api.SignInAsync("idle-org@example.com", "secret1");
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("UpdateSecuritySettingsCommand",
            new { organizationId, mfaRequiredForAllUsers = false, mfaFrequency = "EveryLogin", inactivityTimeoutMinutes = 45, dailySessionResetEnabled = true })).StatusCode);
        var settings = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetSecuritySettingsQuery", new { organizationId }));
        Assert.Equal(45, settings.GetProperty("inactivityTimeoutMinutes").GetInt32());
        Assert.Equal("EveryLogin", settings.GetProperty("mfaFrequency").GetString());

        // 40 minutes ago is past the default 30 but inside the saved 45, so the OK expected on the
        // next call holds only if the organization's timeout is used.
        await _api.WithDbAsync(db => db.Users.Where(u => u.Id == userId)
            .ExecuteUpdateAsync(s => s.SetProperty(u => u.LastAccessAt, DateTime.UtcNow.AddMinutes(-40))));
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("GetIcdCodesQuery", new { }, client)).StatusCode);

        // The search term matches only this test's email, so exactly one row is expected.
        var users = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetSecurityUsersQuery", new { organizationId, search = "idle-org" }));
        Assert.Equal("User", Assert.Single(users.EnumerateArray()).GetProperty("roleName").GetString());
    }

    [Fact]
    public async Task Audit_logs_list_the_organizations_changes_and_mfa_events_only()
    {
        var admin = await UserTests.AdminAsync(_api);
        var organizationId = admin.OrganizationId!.Value;
        var created = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateUserCommand",
            new { userName = "Audited", email = "audited@example.com", password = "secret1", organizationId }));

        // Filtering by the Created action and the new id narrows the log to the single entry for
        // this user, performed by the admin who sent the command.
        var general = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetGeneralAuditLogsQuery",
            new { organizationId, action = "Created", search = created.ToString() }));
        var entry = Assert.Single(general.GetProperty("items").EnumerateArray());
        Assert.Equal("User", entry.GetProperty("entityName").GetString());
        Assert.Equal(admin.Email, entry.GetProperty("performedByEmail").GetString());

        await _api.WithDbAsync(db =>
        {
            // Two MFA entries for the same target, one in another organization; a single row back
            // shows the query keeps to the organization asked for.
            db.MfaAuditLogs.AddRange(
                new MfaAuditLog { Id = Guid.NewGuid(), OrganizationId = organizationId, Action = "MfaReset", PerformedByUserId = admin.Id, TargetUserId = created, Reason = "Lost phone", PerformedAt = DateTime.UtcNow },
                new MfaAuditLog { Id = Guid.NewGuid(), OrganizationId = Guid.NewGuid(), Action = "MfaReset", TargetUserId = created, Reason = "Lost phone", PerformedAt = DateTime.UtcNow });
            // WithDbAsync expects a Task of a result, which SaveChangesAsync supplies.
            return db.SaveChangesAsync();
        });
        var mfa = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetMfaAuditLogsQuery", new { organizationId, search = "audited@" }));
        var row = Assert.Single(mfa.GetProperty("items").EnumerateArray());
        Assert.Equal("Audited", row.GetProperty("targetName").GetString());
        Assert.Equal(admin.Email, row.GetProperty("performedByEmail").GetString());
    }

    [Fact]
    public async Task Column_preferences_are_saved_in_order_and_read_back()
    {
        // With nothing saved the body is empty, so it is read as text; ReadAsync would fail
        // deserializing an empty string.
        Assert.Equal("", await (await _api.PostAsync("GetColumnPreferencesQuery", new { tableKey = "users-grid" })).Content.ReadAsStringAsync());

        var saved = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("SaveColumnPreferencesCommand", new
        {
            tableKey = "users-grid",
            columns = new[] { new { key = "email", visible = true, order = 5 }, new { key = "userName", visible = false, order = 2 } }
        }));
        // The key is sent padded with spaces and is expected to find the same saved row.
        var read = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetColumnPreferencesQuery", new { tableKey = " users-grid " }));
        Assert.Equal(saved.ToString(), read.ToString());
        Assert.Equal(new[] { "userName", "email" }, read.GetProperty("columns").EnumerateArray().Select(c => c.GetProperty("key").GetString()));
        // Columns come back by order, userName (2) before email (5), renumbered by position so
        // email's 5 becomes 1.
        Assert.Equal(1, read.GetProperty("columns")[1].GetProperty("order").GetInt32());

        // A space inside the key is refused, unlike spaces around it.
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAsync("SaveColumnPreferencesCommand",
            new { tableKey = "users grid", columns = new[] { new { key = "email", visible = false, order = 0 } } })).StatusCode);
    }

    [Fact]
    public async Task Support_and_feature_requests_are_mailed_to_support()
    {
        var admin = await UserTests.AdminAsync(_api);
        // The content is sent as a data URL: a media type prefix before the base64 payload.
        var attachment = new { fileName = "screen.txt", mimeType = "text/plain", contentBase64 = "data:text/plain;base64,aGVsbG8=" };
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("SubmitContactSupportCommand", new
        {
            subject = "Cannot upload",
            category = "Bug",
            priority = "High",
            contactEmail = "reporter@example.com",
            description = "The upload <b>fails</b>.",
            userAgent = "curl",
            attachments = new[] { attachment },
            currentUserId = admin.Id
        })).StatusCode);
        var mail = _api.ReadMail("support@meldalix.local", "Cannot upload");
        // The mail holds the description HTML-escaped, and names the attachment and the admin
        // given as currentUserId.
        Assert.Contains("&lt;b&gt;fails&lt;/b&gt;", mail);
        Assert.Contains("screen.txt", mail);
        Assert.Contains(admin.Email, mail);

        var feature = new
        {
            title = "Export users",
            priority = "Low",
            frequency = "Weekly",
            contactEmail = "reporter@example.com",
            description = "Export the user list to a file.",
            problemStatement = "Copying by hand.",
            useCase = "",
            userAgent = "curl",
            attachments = Array.Empty<object>(),
            currentUserId = (Guid?)null
        };
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("SubmitFeatureRequestCommand", feature)).StatusCode);
        Assert.Contains("Copying by hand.", _api.ReadMail("support@meldalix.local", "Export users"));
        // The same request with a five-character description is refused, while the full sentence
        // above passed.
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAsync("SubmitFeatureRequestCommand", feature with { description = "short" })).StatusCode);
    }

    [Fact]
    public async Task Lookups_list_roles_modules_user_statuses_and_visibility_levels()
    {
        var roles = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetRolesLookupQuery"));
        Assert.Contains(roles.EnumerateArray(), r => r.GetProperty("name").GetString() == "SuperAdmin");
        var modules = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetModulesLookupQuery"));
        Assert.Contains(modules.EnumerateArray(), m => m.GetProperty("name").GetString() == "Users");
        var statuses = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetUserStatusesLookupQuery"));
        // Assert.Equal on sequences checks order, so statuses and levels must come back in exactly
        // this order.
        Assert.Equal(new[] { "Pending", "Active", "Inactive" }, statuses.EnumerateArray().Select(s => s.GetProperty("label").GetString()));
        var levels = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetVisibilityLevelsLookupQuery"));
        Assert.Equal(new[] { "Team", "Individual", "Organization" }, levels.EnumerateArray().Select(s => s.GetProperty("value").GetString()));
    }
}
