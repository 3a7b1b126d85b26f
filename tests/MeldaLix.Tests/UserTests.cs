/*
 * Tests user and organization endpoints end to end: invitations with mailed tokens, setting the
 * first password, create, update and delete rules, organization scoping, and the current
 * organization profile. The helpers load the configured first user from the database, resolve role
 * ids by name and poll the mail sink, because the invite mail arrives after the response. All
 * tests share one fixture database, so each test uses its own email addresses. Tests that need a
 * second organization or user insert it directly.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace MeldaLix.Tests;

[Collection(ApiCollection.Name)]
public class UserTests
{
    private readonly ApiFactory _api;

    public UserTests(ApiFactory api)
    {
        _api = api;
    }

    /// <summary>The SuperAdmin that the calls go out as, and their organization.</summary>
    internal static Task<User> AdminAsync(ApiFactory api)
    {
        // Reads the email from the FirstUser:Email configuration key. SingleAsync throws unless
        // exactly one stored user has that email.
        var email = api.Services.GetRequiredService<IConfiguration>()["FirstUser:Email"];
        return api.WithDbAsync(db => db.Users.SingleAsync(u => u.Email == email));
    }

    internal static async Task<Guid> RoleIdAsync(ApiFactory api, string name)
    {
        // Single throws unless exactly one role in the lookup has the given name.
        var roles = await ApiFactory.ReadAsync<JsonElement>(await api.PostAsync("GetRolesLookupQuery"));
        return roles.EnumerateArray().Single(r => r.GetProperty("name").GetString() == name).GetProperty("id").GetGuid();
    }

    /// <summary>The invite mail goes out after the answer, so it is waited for.</summary>
    internal static async Task<string> WaitForMailAsync(ApiFactory api, string to, string subject)
    {
        // ReadMail is expected to throw while the mail is missing. The filter retries the first 50
        // failures (i from 0 to 49), pausing 100 ms each time, which gives about five seconds. At
        // i = 50 the filter is false and the exception reaches the test.
        for (var i = 0; ; i++)
        {
            try
            {
                return api.ReadMail(to, subject);
            }
            catch (Exception) when (i < 50)
            {
                await Task.Delay(100);
            }
        }
    }

    /// <summary>
    /// Invites through CreateUserCommand with no password, the "User" role and the admin as
    /// inviter. The Guid read back is the new user's id.
    /// </summary>
    private async Task<Guid> InviteAsync(string email, Guid organizationId)
    {
        var admin = await AdminAsync(_api);
        var response = await _api.PostAsync("CreateUserCommand", new
        {
            userName = "Invited User",
            email,
            organizationId,
            roleId = await RoleIdAsync(_api, "User"),
            inviterUserId = admin.Id
        });
        return await ApiFactory.ReadAsync<Guid>(response);
    }

    /// <summary>
    /// Takes the run of word characters after "token=" in the mail body. When nothing matches,
    /// Groups[1].Value is an empty string.
    /// </summary>
    private static string InviteToken(string mail) => Regex.Match(mail, @"token=(\w+)").Groups[1].Value;

    [Fact]
    public async Task An_invited_user_sets_a_password_from_the_mail_signs_in_and_sees_the_own_organization()
    {
        const string email = "invited@example.com";
        var admin = await AdminAsync(_api);
        // OrganizationId is nullable; the ! asserts that the admin belongs to an organization.
        var userId = await InviteAsync(email, admin.OrganizationId!.Value);

        var mail = await WaitForMailAsync(_api, email, "Invitation to join");
        Assert.Contains(admin.UserName!, mail);
        var token = InviteToken(mail);
        // Until the password is set from the mail, signing in with it fails.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.PostAuthAsync("Authenticate", new { email, password = "secret1" })).StatusCode);

        var anonymous = _api.CreateClient();
        // The order of these three calls matters. A mismatched confirmation is refused and leaves
        // the token usable. The matching pair succeeds. Reusing the token afterwards is refused,
        // showing the token works only once. An unsigned client is enough, because the token
        // itself identifies the user.
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAsync("SetInitialPasswordCommand", new { token, newPassword = "secret1", confirmPassword = "secret2" }, anonymous)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("SetInitialPasswordCommand", new { token, newPassword = "secret1", confirmPassword = "secret1" }, anonymous)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAsync("SetInitialPasswordCommand", new { token, newPassword = "secret2", confirmPassword = "secret2" }, anonymous)).StatusCode);
        // The unsigned client can set a password but cannot read user data.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.PostAsync("GetUsersQuery", new { }, anonymous)).StatusCode);

        var client = await _api.SignInAsync(email, "secret1");
        // After signing in, the invited user sees exactly the inviter's organization, both as the
        // current profile and as the only row of the organization list.
        var profile = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetCurrentOrganizationQuery", new { userId }, client));
        Assert.Equal(admin.OrganizationId.Value, profile.GetProperty("id").GetGuid());
        var organizations = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetOrganizationsQuery", new { }, client));
        Assert.Equal(admin.OrganizationId.Value, Assert.Single(organizations.GetProperty("items").EnumerateArray()).GetProperty("id").GetGuid());

        // Read back as the default caller: the status became Active once the password was set, and
        // createdByName names the inviter.
        var detail = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetUserDetailQuery", new { id = userId }));
        Assert.Equal("Active", detail.GetProperty("status").GetString());
        Assert.Equal(admin.UserName, detail.GetProperty("createdByName").GetString());
        // A partial value with searchField "email" matches only this one user.
        var users = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetUsersQuery", new { search = "invited@", searchField = "email" }));
        var row = Assert.Single(users.GetProperty("items").EnumerateArray());
        Assert.Equal("User", row.GetProperty("roleName").GetString());
        Assert.Equal(profile.GetProperty("name").GetString(), row.GetProperty("organizationName").GetString());
    }

    [Fact]
    public async Task Creating_a_user_refuses_a_taken_email_an_unknown_role_and_a_bad_address_and_invite_tokens_expire()
    {
        var admin = await AdminAsync(_api);
        // The second user sits under another organization id. The Conflict for it below shows that
        // email uniqueness is checked across organizations.
        await _api.CreateUserAsync("taken@example.com", "secret1", "User", u => u.OrganizationId = admin.OrganizationId);
        await _api.CreateUserAsync("elsewhere@example.com", "secret1", "User", u => u.OrganizationId = Guid.NewGuid());

        // A padded copy of a taken address still conflicts, so the email is trimmed before the
        // uniqueness check.
        Assert.Equal(HttpStatusCode.Conflict, (await _api.PostAsync("CreateUserCommand", new { userName = "A", email = " taken@example.com ", password = "secret1" })).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await _api.PostAsync("CreateUserCommand", new { userName = "A", email = "elsewhere@example.com", password = "secret1" })).StatusCode);
        // An unknown roleId answers NotFound, not BadRequest.
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("CreateUserCommand", new { userName = "A", email = "new@example.com", roleId = Guid.NewGuid() })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAsync("CreateUserCommand", new { userName = "A", email = "not-an-email", password = "123" })).StatusCode);

        // Given a password and Active status, the user is created directly. Sign-in works at once,
        // and no invite row is written for this user.
        var direct = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateUserCommand",
            new { userName = "Direct", email = "direct@example.com", password = "secret1", status = "Active", organizationId = admin.OrganizationId }));
        await _api.SignInAsync("direct@example.com", "secret1");
        Assert.False(await _api.WithDbAsync(db => db.UserInvites.AnyAsync(i => i.UserId == direct)));

        var invited = await InviteAsync("expired@example.com", admin.OrganizationId!.Value);
        var token = InviteToken(await WaitForMailAsync(_api, "expired@example.com", "Invitation to join"));
        // Moves the invite's expiry one minute into the past directly in the database, so expiry
        // is tested without waiting.
        await _api.WithDbAsync(db => db.UserInvites.Where(i => i.UserId == invited)
            .ExecuteUpdateAsync(s => s.SetProperty(i => i.ExpiresAt, DateTime.UtcNow.AddMinutes(-1))));
        var anonymous = _api.CreateClient();
        // An expired token answers BadRequest, while a token that matches no invite answers
        // NotFound.
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAsync("SetInitialPasswordCommand", new { token, newPassword = "secret1", confirmPassword = "secret1" }, anonymous)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("SetInitialPasswordCommand", new { token = "unknown", newPassword = "secret1", confirmPassword = "secret1" }, anonymous)).StatusCode);
    }

    [Fact]
    public async Task A_user_is_updated_with_role_modules_and_password_then_deleted()
    {
        var admin = await AdminAsync(_api);
        var userId = await _api.CreateUserAsync("edit@example.com", "secret1", "User", u => u.OrganizationId = admin.OrganizationId);
        await _api.CreateUserAsync("other-edit@example.com", "secret1", "User", u => u.OrganizationId = admin.OrganizationId);
        // Uses the first two modules from the lookup. The detail check sorts both lists, because
        // the order of moduleIds is not asserted.
        var modules = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetModulesLookupQuery"));
        var moduleIds = modules.EnumerateArray().Take(2).Select(m => m.GetProperty("id").GetGuid()).ToList();
        var adminRole = await RoleIdAsync(_api, "Admin");

        // One update changes name, email, role, modules and password together. `with` copies the
        // anonymous object with one property changed for the conflict and unknown-role cases
        // below.
        var update = new { id = userId, userName = "Edited", email = "edited@example.com", organizationId = admin.OrganizationId, roleId = adminRole, status = "Active", moduleIds, newPassword = "secret2" };
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("UpdateUserCommand", update)).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await _api.PostAsync("UpdateUserCommand", update with { email = "other-edit@example.com" })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("UpdateUserCommand", update with { roleId = Guid.NewGuid() })).StatusCode);

        var detail = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetUserDetailQuery", new { id = userId }));
        Assert.Equal("edited@example.com", detail.GetProperty("email").GetString());
        Assert.Equal(adminRole, detail.GetProperty("roleId").GetGuid());
        Assert.Equal(moduleIds.OrderBy(i => i), detail.GetProperty("moduleIds").EnumerateArray().Select(m => m.GetGuid()).OrderBy(i => i));
        // Signing in with the new email and the new password confirms that both were stored.
        await _api.SignInAsync("edited@example.com", "secret2");

        // After the delete, both reading the user and deleting it again answer NotFound.
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("DeleteUserCommand", new { id = userId })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("GetUserDetailQuery", new { id = userId })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("DeleteUserCommand", new { id = userId })).StatusCode);
    }

    [Fact]
    public async Task Users_and_organizations_of_another_organization_are_hidden()
    {
        var admin = await AdminAsync(_api);
        // An Admin of the first user's organization, signed in on their own client, makes every
        // call below.
        await _api.CreateUserAsync("org-admin@example.com", "secret1", "Admin", u => u.OrganizationId = admin.OrganizationId);
        var client = await _api.SignInAsync("org-admin@example.com", "secret1");
        // The other organization is inserted straight through the DbContext, and its id is
        // returned from the callback.
        var otherOrganization = await _api.WithDbAsync(async db =>
        {
            var organization = new Organization { Id = Guid.NewGuid(), Name = "Other practice", IsActive = true };
            db.Organizations.Add(organization);
            await db.SaveChangesAsync();
            return organization.Id;
        });
        var stranger = await _api.CreateUserAsync("stranger@example.com", "secret1", "User", u => u.OrganizationId = otherOrganization);

        // Each operation on a user of another organization answers NotFound, including creating a
        // new user into that organization.
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("GetUserDetailQuery", new { id = stranger }, client)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("UpdateUserCommand", new { id = stranger, userName = "X", email = "stranger@example.com", status = "Active" }, client)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("DeleteUserCommand", new { id = stranger }, client)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("GetCurrentOrganizationQuery", new { userId = stranger }, client)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("CreateUserCommand", new { userName = "A", email = "into-other@example.com", organizationId = otherOrganization }, client)).StatusCode);
        // Filtering the list by a foreign organization returns zero rows rather than an error.
        var users = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetUsersQuery", new { organizationId = otherOrganization }, client));
        Assert.Equal(0, users.GetProperty("totalCount").GetInt32());
        var organizations = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetOrganizationsQuery", new { pageSize = 100 }, client));
        Assert.DoesNotContain(organizations.GetProperty("items").EnumerateArray(), o => o.GetProperty("id").GetGuid() == otherOrganization);
    }

    [Fact]
    public async Task The_SuperAdmin_creates_an_organization_and_a_user_in_it_and_lists_every_organization()
    {
        var admin = await AdminAsync(_api);
        // These calls use the default caller, who can create organizations and place users in any
        // of them.
        var created = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateOrganizationCommand", new { name = "Second practice" }));
        var userId = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateUserCommand",
            new { userName = "Second", email = "second@example.com", password = "secret1", status = "Active", organizationId = created }));

        var detail = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetUserDetailQuery", new { id = userId }));
        Assert.Equal(created, detail.GetProperty("organizationId").GetGuid());
        // pageSize 100 leaves room for organizations created by other tests in the shared
        // database.
        var organizations = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetOrganizationsQuery", new { pageSize = 100 }));
        var ids = organizations.GetProperty("items").EnumerateArray().Select(o => o.GetProperty("id").GetGuid()).ToList();
        Assert.Contains(created, ids);
        Assert.Contains(admin.OrganizationId!.Value, ids);
    }

    [Fact]
    public async Task A_caller_without_an_organization_sees_no_organizations_rows_but_their_own_user()
    {
        // The entity goes into a separate organization, so the caller with no organization has a
        // row they must not see.
        var (client, organizationId) = await EntityTests.OrganizationUserAsync(_api);
        await EntityTests.CreateEntityAsync(_api, client, organizationId, "Not for strangers");
        // Created without setting OrganizationId, so this user belongs to no organization.
        var userId = await _api.CreateUserAsync("no-org@example.com", "secret1", "User");
        var loner = await _api.SignInAsync("no-org@example.com", "secret1");

        var entities = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetEntitiesQuery", new { }, loner));
        Assert.Equal(0, entities.GetProperty("totalCount").GetInt32());
        var organizations = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetOrganizationsQuery", new { }, loner));
        Assert.Empty(organizations.GetProperty("items").EnumerateArray());
        // The caller with no organization still reads their own user detail.
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("GetUserDetailQuery", new { id = userId }, loner)).StatusCode);
    }

    [Fact]
    public async Task The_current_organization_is_created_updated_and_read_with_its_logo_link()
    {
        // The padded name is stored trimmed and the new organization is active. The empty name
        // below is refused.
        var created = await ApiFactory.ReadAsync<Guid>(await _api.PostAsync("CreateOrganizationCommand", new { name = " New practice " }));
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAsync("CreateOrganizationCommand", new { name = "" })).StatusCode);
        var organization = await _api.WithDbAsync(db => db.Organizations.SingleAsync(o => o.Id == created));
        Assert.Equal("New practice", organization.Name);
        Assert.True(organization.IsActive);

        var admin = await AdminAsync(_api);
        // The update is addressed by userId and lands on that user's organization, which the query
        // below reads back the same way.
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("UpdateCurrentOrganizationCommand", new
        {
            userId = admin.Id,
            name = "MeldaLix Billing",
            defaultTimeZone = "America/Chicago",
            logoUrl = "logos/meldalix.png",
            city = "Austin"
        })).StatusCode);

        var profile = await ApiFactory.ReadAsync<JsonElement>(await _api.PostAsync("GetCurrentOrganizationQuery", new { userId = admin.Id }));
        Assert.Equal("MeldaLix Billing", profile.GetProperty("name").GetString());
        Assert.Equal("America/Chicago", profile.GetProperty("defaultTimeZone").GetString());
        Assert.Equal("Austin", profile.GetProperty("city").GetString());
        // Only the ending is checked: the stored relative path is returned with a prefix in front
        // of it.
        Assert.EndsWith("/logos/meldalix.png", profile.GetProperty("logoUrl").GetString());
        // An unknown userId answers NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await _api.PostAsync("UpdateCurrentOrganizationCommand", new { userId = Guid.NewGuid(), name = "X" })).StatusCode);
    }
}
