/*
 * Exercises the account and sign-in flows over HTTP: registration with mailed verification, role
 * checks, refresh-token rotation, inactivity and logout, password reset, MFA by mail and by
 * authenticator app, admin reset passkeys and daily session resets. Tests create users through the
 * shared ApiFactory. They read the mails it captures to pull out link tokens and six-digit codes,
 * and sign in to get a client that carries the access token. To reach states that would otherwise
 * take time, such as expired tokens, idle users or stale MFA checks, they move timestamps back in
 * the database and expect the next call to be refused. Each test uses its own email address, since
 * the factory and its database are shared.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using OtpNet;

namespace MeldaLix.Tests;

[Collection(ApiCollection.Name)]
public class AuthTests
{
    private readonly ApiFactory _api;

    public AuthTests(ApiFactory api)
    {
        _api = api;
    }

    /// <summary>
    /// Captures word characters, dots and hyphens after "token=", so the match stops at a quote or
    /// ampersand; without a match it returns an empty string rather than throwing.
    /// </summary>
    private static string LinkToken(string mail) => Regex.Match(mail, @"token=([\w.-]+)").Groups[1].Value;

    /// <summary>
    /// Takes the first six-digit number that sits alone in a paragraph tag; as with LinkToken, no
    /// match yields an empty string.
    /// </summary>
    private static string Code(string mail) => Regex.Match(mail, @"<p>(\d{6})</p>").Groups[1].Value;

    /// <summary>
    /// Reads any response body as JSON, whether tokens, a passkey or the audit log array.
    /// </summary>
    private async Task<JsonElement> TokensAsync(HttpResponseMessage response) => await ApiFactory.ReadAsync<JsonElement>(response);

    [Fact]
    public async Task Registration_is_verified_by_mailed_link_and_then_signs_in_and_calls_jobs()
    {
        const string email = "reg@example.com";
        // Registering the same email a second time is refused with Conflict, and sign-in stays
        // refused until the account is verified.
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAuthAsync("Register", new { userName = "Reg", email, password = "secret1" })).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await _api.PostAuthAsync("Register", new { userName = "Reg", email, password = "secret1" })).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.PostAuthAsync("Authenticate", new { email, password = "secret1" })).StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await _api.PostAuthAsync("ResendAccountVerificationEmail", new { email })).StatusCode);
        var token = LinkToken(_api.ReadMail(email, "Verify your account"));
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAuthAsync("VerifyAccount", new { token })).StatusCode);
        // A verification token works once; using it again is a bad request.
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAuthAsync("VerifyAccount", new { token })).StatusCode);

        var client = await _api.SignInAsync(email, "secret1");
        // This call is the one a role-less user is refused in the next test.
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("GetCptHcpcsCodesQuery", new { }, client)).StatusCode);
    }

    [Fact]
    public async Task Calls_need_a_valid_sign_in_and_a_role_the_request_allows()
    {
        // Created with no role, so sign-in works but only requests open to any signed-in user
        // pass.
        await _api.CreateUserAsync("norole@example.com", "secret1");

        var wrong = await _api.PostAuthAsync("Authenticate", new { email = "norole@example.com", password = "wrong1" });
        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
        // A malformed email with an empty password fails validation with BadRequest rather than
        // Unauthorized.
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAuthAsync("Authenticate", new { email = "not-an-email", password = "" })).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.PostAsync("GetIcdCodesQuery", new { }, _api.CreateClient())).StatusCode);
        // A request with no token and one with an unparseable token are both refused as
        // unauthenticated.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.PostAsync("GetIcdCodesQuery", new { }, _api.ClientWithToken("not.a.token"))).StatusCode);

        var client = await _api.SignInAsync("norole@example.com", "secret1");
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("GetIcdCodesQuery", new { }, client)).StatusCode);
        // The user is signed in but lacks a role this query allows, so the answer is Forbidden,
        // not Unauthorized.
        Assert.Equal(HttpStatusCode.Forbidden, (await _api.PostAsync("GetCptHcpcsCodesQuery", new { }, client)).StatusCode);
    }

    [Fact]
    public async Task Refresh_rotates_and_refuses_a_reused_or_expired_token()
    {
        await _api.CreateUserAsync("refresh@example.com", "secret1", "User");
        var first = await TokensAsync(await _api.PostAuthAsync("Authenticate", new { email = "refresh@example.com", password = "secret1" }));
        var oldRefresh = first.GetProperty("refreshToken").GetString();

        // Redeeming the refresh token returns a fresh access and refresh pair; the old refresh
        // token is then refused.
        var second = await TokensAsync(await _api.PostAuthAsync("RefreshToken", new { token = oldRefresh }));
        var client = _api.ClientWithToken(second.GetProperty("accessToken").GetString()!);
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("GetCptHcpcsCodesQuery", new { }, client)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.PostAuthAsync("RefreshToken", new { token = oldRefresh })).StatusCode);

        var newRefresh = second.GetProperty("refreshToken").GetString();
        // Setting the new token's expiry a minute in the past makes it expired without waiting.
        await _api.WithDbAsync(db => db.Tokens.Where(t => t.Value == newRefresh)
            .ExecuteUpdateAsync(s => s.SetProperty(t => t.ExpiresAt, DateTime.UtcNow.AddMinutes(-1))));
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.PostAuthAsync("RefreshToken", new { token = newRefresh })).StatusCode);
    }

    [Fact]
    public async Task Inactivity_and_logout_end_the_session()
    {
        var userId = await _api.CreateUserAsync("idle@example.com", "secret1", "User");
        var client = await _api.SignInAsync("idle@example.com", "secret1");
        // Moving the last access 31 minutes back makes the signed-in client's next call fail for
        // inactivity.
        await _api.WithDbAsync(db => db.Users.Where(u => u.Id == userId)
            .ExecuteUpdateAsync(s => s.SetProperty(u => u.LastAccessAt, DateTime.UtcNow.AddMinutes(-31))));
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.PostAsync("GetIcdCodesQuery", new { }, client)).StatusCode);

        // A fresh sign-in restores access.
        var tokens = await TokensAsync(await _api.PostAuthAsync("Authenticate", new { email = "idle@example.com", password = "secret1" }));
        client = _api.ClientWithToken(tokens.GetProperty("accessToken").GetString()!);
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("GetIcdCodesQuery", new { }, client)).StatusCode);

        // Logout ends both the access token's session and its refresh token.
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAuthAsync("Logout", new { }, client)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.PostAsync("GetIcdCodesQuery", new { }, client)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.PostAuthAsync("RefreshToken", new { token = tokens.GetProperty("refreshToken").GetString() })).StatusCode);
    }

    [Fact]
    public async Task Forgotten_password_mail_resets_the_password_once()
    {
        await _api.CreateUserAsync("forgot@example.com", "secret1", "User");
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAuthAsync("SendResetPasswordEmail", new { email = "forgot@example.com" })).StatusCode);
        var token = LinkToken(_api.ReadMail("forgot@example.com", "Reset your password"));

        Assert.Equal(HttpStatusCode.OK, (await _api.PostAuthAsync("ResetPassword", new { token, newPassword = "secret2" })).StatusCode);
        // The reset token works once, and the old password stops working; SignInAsync with the new
        // one must succeed.
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAuthAsync("ResetPassword", new { token, newPassword = "secret3" })).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.PostAuthAsync("Authenticate", new { email = "forgot@example.com", password = "secret1" })).StatusCode);
        await _api.SignInAsync("forgot@example.com", "secret2");
    }

    [Fact]
    public async Task Mfa_by_mailed_code_is_enrolled_and_asked_again_after_24_hours_or_at_every_sign_in_as_the_organization_says()
    {
        const string email = "mfa@example.com";
        // The user gets an organization id of its own, so the settings change at the end touches
        // only this user's organization.
        var organizationId = Guid.NewGuid();
        var userId = await _api.CreateUserAsync(email, "secret1", "User", u => u.OrganizationId = organizationId);

        // Enrolment mails a code, which must be verified before the factor counts.
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAuthAsync("EnrollMfaViaEmail", new { userId })).StatusCode);
        var enrolCode = Code(_api.ReadMail(email, "Your sign-in code"));
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.PostAuthAsync("VerifyMfa", new { userId, code = "bad" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAuthAsync("VerifyMfa", new { userId, code = enrolCode })).StatusCode);
        // Straight after verification, sign-in needs no second factor.
        Assert.False((await TokensAsync(await _api.PostAuthAsync("Authenticate", new { email, password = "secret1" }))).GetProperty("requiresMfa").GetBoolean());

        // Moving the last MFA check 25 hours back puts it past the 24-hour window, so sign-in asks
        // again and issues no access token.
        await _api.WithDbAsync(db => db.Users.Where(u => u.Id == userId)
            .ExecuteUpdateAsync(s => s.SetProperty(u => u.LastMfaVerifiedAt, DateTime.UtcNow.AddHours(-25))));
        var challenge = await TokensAsync(await _api.PostAuthAsync("Authenticate", new { email, password = "secret1" }));
        Assert.True(challenge.GetProperty("requiresMfa").GetBoolean());
        Assert.Equal(JsonValueKind.Null, challenge.GetProperty("accessToken").ValueKind);
        // The challenge is answered by mailing a new code and verifying it, which returns the
        // tokens.
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAuthAsync("SendMfaEmailOtp", new { userId = userId.ToString() })).StatusCode);
        var signedIn = await TokensAsync(await _api.PostAuthAsync("VerifyMfa", new { userId, code = Code(_api.ReadMail(email, "Your sign-in code")) }));
        var client = _api.ClientWithToken(signedIn.GetProperty("accessToken").GetString()!);
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("GetIcdCodesQuery", new { }, client)).StatusCode);

        // With EveryLogin, every sign-in asks for the second factor, even straight after a
        // verified one.
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("UpdateSecuritySettingsCommand",
            new { organizationId, mfaRequiredForAllUsers = false, mfaFrequency = "EveryLogin", inactivityTimeoutMinutes = 30, dailySessionResetEnabled = false })).StatusCode);
        Assert.True((await TokensAsync(await _api.PostAuthAsync("Authenticate", new { email, password = "secret1" }))).GetProperty("requiresMfa").GetBoolean());
    }

    [Fact]
    public async Task An_admin_turns_mfa_on_and_generates_a_reset_passkey_that_signs_the_user_in_once()
    {
        const string email = "passkey@example.com";
        var userId = await _api.CreateUserAsync(email, "secret1", "User");
        // The admin's id is checked against the audit log entry below.
        var admin = await UserTests.AdminAsync(_api);

        // Admin enforcement turns MFA on, so the user's next sign-in asks for it.
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("authenticator/SetAdminMfaEnforcement", new { userId, enabled = true, reason = "Policy" })).StatusCode);
        Assert.True((await TokensAsync(await _api.PostAuthAsync("Authenticate", new { email, password = "secret1" }))).GetProperty("requiresMfa").GetBoolean());

        // The passkey signs the user in once; a second use is refused.
        var passkey = (await TokensAsync(await _api.PostAsync("authenticator/GenerateResetPasskey", new { userId, reason = "Lost phone" }))).GetProperty("passkey").GetString();
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAuthAsync("VerifyMfaResetPasskey", new { userId, passkey })).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.PostAuthAsync("VerifyMfaResetPasskey", new { userId, passkey })).StatusCode);

        // Audit entries come newest first: the passkey's use, its generation, then the
        // enforcement.
        var log = (await TokensAsync(await _api.PostAsync("authenticator/GetMfaAuditLogs", new { userId }))).EnumerateArray().ToList();
        Assert.Equal(new[] { "ResetPasskeyUsed", "ResetPasskeyGenerated", "AdminMfaEnabled" }, log.Select(l => l.GetProperty("action").GetString()));
        // The generation entry records who generated it and the reason they gave.
        Assert.Equal(admin.Id, log[1].GetProperty("performedByUserId").GetGuid());
        Assert.Equal("Lost phone", log[1].GetProperty("reason").GetString());
    }

    [Fact]
    public async Task An_authenticator_app_is_added_with_its_code_and_its_codes_then_pass_mfa()
    {
        const string email = "app@example.com";
        var userId = await _api.CreateUserAsync(email, "secret1", "User");
        var client = await _api.SignInAsync(email, "secret1");

        // The shared key is base32-encoded; the Totp built from it plays the part of the
        // authenticator app.
        var key = await TokensAsync(await _api.PostAsync("authenticator/GetAuthenticatorKey", new { userId }, client));
        Assert.StartsWith("otpauth://totp/", key.GetProperty("authenticatorUri").GetString());
        var app = new Totp(Base32Encoding.ToBytes(key.GetProperty("sharedKey").GetString()));
        // A malformed code is refused, and a code for the current time adds the app.
        Assert.Equal(HttpStatusCode.BadRequest, (await _api.PostAsync("authenticator/AddAuthenticator", new { userId, code = "bad" }, client)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("authenticator/AddAuthenticator", new { userId, code = app.ComputeTotp(DateTime.UtcNow) }, client)).StatusCode);

        // Once the app is added, sign-in asks for MFA, and the app's current code completes it.
        Assert.True((await TokensAsync(await _api.PostAuthAsync("Authenticate", new { email, password = "secret1" }))).GetProperty("requiresMfa").GetBoolean());
        var signedIn = await TokensAsync(await _api.PostAuthAsync("VerifyMfa", new { userId, code = app.ComputeTotp(DateTime.UtcNow) }));
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("GetIcdCodesQuery", new { }, _api.ClientWithToken(signedIn.GetProperty("accessToken").GetString()!))).StatusCode);
    }

    [Fact]
    public async Task A_session_begun_on_an_earlier_day_ends_when_the_organization_resets_sessions_daily()
    {
        // Turns daily reset on for the user's own organization, with a 30-minute inactivity limit
        // the test stays within.
        var organizationId = Guid.NewGuid();
        var userId = await _api.CreateUserAsync("daily@example.com", "secret1", "User", u => u.OrganizationId = organizationId);
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("UpdateSecuritySettingsCommand",
            new { organizationId, mfaRequiredForAllUsers = false, mfaFrequency = "OnceEvery24Hours", inactivityTimeoutMinutes = 30, dailySessionResetEnabled = true })).StatusCode);
        var client = await _api.SignInAsync("daily@example.com", "secret1");
        Assert.Equal(HttpStatusCode.OK, (await _api.PostAsync("GetIcdCodesQuery", new { }, client)).StatusCode);

        // UtcNow.Date.AddMinutes(-1) is 23:59 on the previous UTC day, so the session now appears
        // to have begun yesterday and the next call is refused.
        await _api.WithDbAsync(db => db.UserSessions.Where(s => s.UserId == userId)
            .ExecuteUpdateAsync(s => s.SetProperty(x => x.StartedAt, DateTime.UtcNow.Date.AddMinutes(-1))));
        Assert.Equal(HttpStatusCode.Unauthorized, (await _api.PostAsync("GetIcdCodesQuery", new { }, client)).StatusCode);
    }
}
