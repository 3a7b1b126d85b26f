/*
 * Handles account access against the database context: password sign-in with an e-mailed or
 * authenticator-app second factor, refresh-token rotation, logout, registration with e-mailed
 * verification, and password reset. Every one-time secret is a Token row with a type, a value and
 * an expiry, looked up by value, and it is used up by setting UsedAt. SignInAsync is where a
 * session, a refresh token and an access token are created; each flow that issues tokens goes
 * through it except RefreshTokenAsync, which adds only a new refresh token. The token row is saved
 * before its mail is sent, and a failed send is only logged, so the calling flow still reports
 * success.
 */
using System.Net;
using System.Security.Cryptography;
using Ardalis.Result;
using MeldaLix.Application.Authentication.Commands;
using MeldaLix.Application.Authentication.Commands.RefreshToken;
using MeldaLix.Application.Authentication.Commands.Register;
using MeldaLix.Application.Authentication.Commands.ResendAccountVerificationEmail;
using MeldaLix.Application.Authentication.Commands.VerifyMfa;
using MeldaLix.Application.Authentication.Models;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MeldaLix.Infrastructure.Email;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RoleNames = MeldaLix.Domain.Constants.Roles;

namespace MeldaLix.Infrastructure.Identity;

/// <summary>
/// Sign-in with password and e-mailed MFA code, refresh-token rotation, registration with e-mailed
/// verification, and password reset by e-mailed link. Every secret handed out is a Token row that
/// serves once.
/// </summary>
public class AuthenticationService : IAuthenticationService
{
    /// <summary>
    /// These lifetimes are counted from when each token is created: verification links use 24
    /// hours, reset links one hour, and MFA codes ten minutes.
    /// </summary>
    private static readonly TimeSpan AccountVerificationLifetime = TimeSpan.FromHours(24);
    private static readonly TimeSpan PasswordResetLifetime = TimeSpan.FromHours(1);
    private static readonly TimeSpan MfaCodeLifetime = TimeSpan.FromMinutes(10);
    /// <summary>
    /// Checked only in RegisterAsync and ResetPasswordAsync. Six spaces fail the whitespace test,
    /// but " abcde" with a leading space passes and is hashed exactly as typed, because passwords
    /// are never trimmed.
    /// </summary>
    private const int MinimumPasswordLength = 6;
    /// <summary>
    /// Compared with the organization's MfaFrequency by exact, case-sensitive string equality.
    /// </summary>
    private const string MfaOnceEvery24Hours = "OnceEvery24Hours";

    private readonly IApplicationDbContext _context;
    private readonly IJwtTokenService _jwtTokenService;
    private readonly IPasswordHasher _passwordHasher;
    private readonly IEmailService _emailService;
    private readonly IEmailTemplateLoader _templateLoader;
    private readonly IUserLastAccessService _lastAccessService;
    private readonly ISessionSettingsService _sessionSettingsService;
    /// <summary>
    /// Both settings objects are read once, in the constructor, so later configuration changes do
    /// not reach an existing instance.
    /// </summary>
    private readonly JwtSettings _jwtSettings;
    private readonly ClientAppSettings _clientApp;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<AuthenticationService> _logger;

    public AuthenticationService(
        IApplicationDbContext context,
        IJwtTokenService jwtTokenService,
        IPasswordHasher passwordHasher,
        IEmailService emailService,
        IEmailTemplateLoader templateLoader,
        IUserLastAccessService lastAccessService,
        ISessionSettingsService sessionSettingsService,
        IOptions<JwtSettings> jwtSettings,
        IOptions<ClientAppSettings> clientApp,
        TimeProvider timeProvider,
        ILogger<AuthenticationService> logger)
    {
        _context = context;
        _jwtTokenService = jwtTokenService;
        _passwordHasher = passwordHasher;
        _emailService = emailService;
        _templateLoader = templateLoader;
        _lastAccessService = lastAccessService;
        _sessionSettingsService = sessionSettingsService;
        _jwtSettings = jwtSettings.Value;
        _clientApp = clientApp.Value;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    /// <summary>
    /// The single source of the current UTC time, taken from the injected TimeProvider, so token
    /// expiries and session times all follow a replaced clock.
    /// </summary>
    private DateTime Now => _timeProvider.GetUtcNow().UtcDateTime;

    public async Task<Result<TokenResponse>> AuthenticateAsync(LoginRequest request, CancellationToken cancellationToken = default)
    {
        // Only surrounding spaces are removed; the case of the address is not changed before it is
        // compared with the stored e-mail.
        var email = request.Email.Trim();
        var user = await _context.Users
            .Include(u => u.RoleEntity)
            .FirstOrDefaultAsync(u => u.Email == email, cancellationToken);

        // An unknown e-mail and a wrong password give the same message, so the answer does not
        // show whether the account exists.
        if (user == null || !_passwordHasher.Verify(request.Password, user.HashedPassword))
            return Result<TokenResponse>.Unauthorized("Invalid email or password.");

        // Reached only after the password matches. Pending reads as "not verified", and any other
        // status besides Active reads as inactive.
        if (user.Status != UserStatus.Active)
            return Result<TokenResponse>.Unauthorized(user.Status == UserStatus.Pending ? "Account is not verified." : "Account is inactive.");

        // MFA enabled by the user or required by the organization: the tokens wait for the code,
        // unless the organization's MFA frequency lets a recent one serve.
        if ((user.IsTwoFactorEnabled || user.IsAdmin2FaConfigured) && !await RecentMfaServesAsync(user, cancellationToken))
        {
            // A new code is mailed at each such sign-in; earlier unused codes are not revoked and
            // stay valid until they expire.
            await SendMfaCodeAsync(user, TokenType.MfaCode, cancellationToken);
            // No tokens yet: the client gets RequiresMfa and the user's id, which it sends back as
            // the UserId of the verify request.
            return Result.Success(new TokenResponse(null, null, null, RequiresMfa: true, UserId: user.Id));
        }

        // Tokens are issued at once when MFA is not required or a recent verification still
        // serves.
        return Result.Success(await SignInAsync(user, cancellationToken));
    }

    public async Task<Result<TokenResponse>> VerifyMfaAsync(MfaVerifyRequest request, CancellationToken cancellationToken = default)
    {
        // Only an active user can finish MFA; an unknown or inactive id gets the same message as a
        // wrong code.
        var user = await FindActiveUserAsync(request.UserId, cancellationToken);
        if (user == null)
            return Result<TokenResponse>.Unauthorized("Invalid or expired code.");

        var now = Now;
        var code = request.Code?.Trim();
        // Both sign-in and enrolment codes are accepted here. The query matches the trimmed value
        // and skips used or expired rows, so a stale code is simply not found.
        var token = await _context.Tokens.FirstOrDefaultAsync(t =>
            t.UserId == user.Id
            && (t.Type == TokenType.MfaCode || t.Type == TokenType.MfaEnrollment)
            && t.Value == code
            && t.UsedAt == null
            && t.ExpiresAt > now, cancellationToken);
        // Besides the e-mailed code, the current code of the user's authenticator app serves.
        if (token == null && !(user.AuthenticatorKey != null && AuthenticatorService.IsValidCode(user.AuthenticatorKey, code, now)))
            return Result<TokenResponse>.Unauthorized("Invalid or expired code.");

        // An authenticator-app code has no row, so only an e-mailed code is marked as used.
        if (token != null)
            token.UsedAt = now;
        // Set on every successful verification; RecentMfaServesAsync measures its 24-hour window
        // from this value.
        user.LastMfaVerifiedAt = now;
        // Only an enrolment code switches MFA on, and only once: a user who already has MFA on
        // keeps the original MfaEnrolledAt and gets no second audit entry.
        if (token?.Type == TokenType.MfaEnrollment && !user.IsTwoFactorEnabled)
        {
            user.IsTwoFactorEnabled = true;
            user.MfaEnrolledAt = now;
            AddMfaAudit(user, "EmailMfaEnrolled", now);
        }

        // The used token and the user changes are not saved separately; the SaveChangesAsync
        // inside SignInAsync stores them together with the new session.
        return Result.Success(await SignInAsync(user, cancellationToken));
    }

    public async Task<Result<TokenResponse>> VerifyMfaResetPasskeyAsync(MfaPasskeyVerifyRequest request, CancellationToken cancellationToken = default)
    {
        var user = await FindActiveUserAsync(request.UserId, cancellationToken);
        if (user == null)
            return Result<TokenResponse>.Unauthorized("Invalid or expired passkey.");

        var now = Now;
        var passkey = request.Passkey?.Trim();
        var token = await _context.Tokens.FirstOrDefaultAsync(t =>
            t.UserId == user.Id
            && t.Type == TokenType.MfaResetPasskey
            && t.Value == passkey
            && t.UsedAt == null
            && t.ExpiresAt > now, cancellationToken);
        // A wrong, used or expired passkey all give the same message.
        if (token == null)
            return Result<TokenResponse>.Unauthorized("Invalid or expired passkey.");

        // The passkey stands in for the lost second factor once; the user enrols again afterwards.
        token.UsedAt = now;
        // The second factor is cleared completely, including both the e-mail MFA flag and the
        // authenticator key. Later sign-ins then ask for a code only if IsAdmin2FaConfigured is
        // set.
        user.IsTwoFactorEnabled = false;
        user.AuthenticatorKey = null;
        user.MfaEnrolledAt = null;
        user.LastMfaVerifiedAt = now;
        AddMfaAudit(user, "ResetPasskeyUsed", now);

        return Result.Success(await SignInAsync(user, cancellationToken));
    }

    public async Task<Result> SendMfaEmailOtpAsync(string userId, CancellationToken cancellationToken = default)
    {
        // A userId that is not a GUID is treated like an unknown user and gives NotFound, not a
        // validation error.
        var user = Guid.TryParse(userId, out var id) ? await FindActiveUserAsync(id, cancellationToken) : null;
        if (user == null)
            return Result.NotFound();

        // Needs only an active user's id; the code always goes to that user's own stored address.
        await SendMfaCodeAsync(user, TokenType.MfaCode, cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Mails an enrolment code; MFA is switched on when that code is verified.
    /// </summary>
    public async Task<Result> EnrollMfaViaEmailAsync(string userId, CancellationToken cancellationToken = default)
    {
        var user = Guid.TryParse(userId, out var id) ? await FindActiveUserAsync(id, cancellationToken) : null;
        if (user == null)
            return Result.NotFound();

        // The code is of type MfaEnrollment, so entering it in VerifyMfaAsync is what switches MFA
        // on.
        await SendMfaCodeAsync(user, TokenType.MfaEnrollment, cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Rotates the refresh token: the one presented is used up, so presenting it again fails.
    /// </summary>
    public async Task<Result<TokenResponse>> RefreshTokenAsync(RefreshTokenRequest request, CancellationToken cancellationToken = default)
    {
        var now = Now;
        // The lookup is by value alone and includes used and expired rows, so token.IsValid makes
        // the decision. The user and role are loaded for GenerateAccessToken.
        var token = await _context.Tokens
            .Include(t => t.User)
            .ThenInclude(u => u.RoleEntity)
            .FirstOrDefaultAsync(t => t.Type == TokenType.Refresh && t.Value == request.Token, cancellationToken);
        if (token == null || !token.IsValid(now))
            return Result<TokenResponse>.Unauthorized("Invalid or expired refresh token.");

        // The timeout comes from the user's session settings. Any result other than Allowed
        // refuses the refresh before the presented token is used up, so that token is left
        // untouched.
        var timeout = await _sessionSettingsService.GetInactivityTimeoutMinutesAsync(token.UserId, cancellationToken);
        if (await _lastAccessService.CheckAndUpdateLastAccessAsync(token.UserId, timeout, cancellationToken) != InactivityCheckResult.Allowed)
            return Result<TokenResponse>.Unauthorized("Session expired.");

        // The old token is used up and the new one added in the same save, so a failed save leaves
        // the old token usable and issues no new one.
        token.UsedAt = now;
        var refreshToken = AddRefreshToken(token.UserId, now);
        await _context.SaveChangesAsync(cancellationToken);

        // No new UserSession is opened here; a refresh continues the session that sign-in started.
        return Result.Success(new TokenResponse(
            _jwtTokenService.GenerateAccessToken(token.User),
            refreshToken,
            now.AddMinutes(_jwtSettings.AccessTokenMinutes)));
    }

    /// <summary>
    /// Creates a pending account with the User role and mails the verification link; the account
    /// signs in once verified.
    /// </summary>
    public async Task<Result> RegisterAsync(RegisterRequest request, CancellationToken cancellationToken = default)
    {
        // A null or blank e-mail becomes empty and is rejected; otherwise the trimmed address is
        // used for the duplicate check and is stored.
        var email = request.Email?.Trim() ?? string.Empty;
        if (email.Length == 0)
            return Result.Invalid(new ValidationError("Email is required."));
        if (string.IsNullOrWhiteSpace(request.Password) || request.Password.Length < MinimumPasswordLength)
            return Result.Invalid(new ValidationError($"Password must be at least {MinimumPasswordLength} characters."));

        if (await _context.Users.AnyAsync(u => u.Email == email, cancellationToken))
            return Result.Conflict("Email already registered.");

        // If no role named User exists, the account is created with RoleId and Role left null.
        var role = await _context.Roles.FirstOrDefaultAsync(r => r.Name == RoleNames.User, cancellationToken);
        var user = new User
        {
            Id = Guid.NewGuid(),
            UserName = string.IsNullOrWhiteSpace(request.UserName) ? email : request.UserName.Trim(),
            Email = email,
            HashedPassword = _passwordHasher.Hash(request.Password),
            Status = UserStatus.Pending,
            RoleId = role?.Id,
            Role = role?.Name
        };
        // The user is only tracked at this point; the SaveChangesAsync in SendLinkAsync stores the
        // user and the verification token together.
        _context.Users.Add(user);

        // If the mail fails, the account still exists and the result is still success; the resend
        // flow can mail a new link.
        await SendLinkAsync(user, TokenType.AccountVerification, AccountVerificationLifetime, "verify-account", "VerifyAccount", "Verify your account", cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Answers success for unknown or already verified addresses too, so it tells nobody which
    /// addresses have accounts.
    /// </summary>
    public async Task<Result> ResendAccountVerificationEmailAsync(ResendAccountVerificationEmailRequest request, CancellationToken cancellationToken = default)
    {
        var email = request.Email?.Trim();
        var user = await _context.Users.FirstOrDefaultAsync(u => u.Email == email, cancellationToken);
        // Only a Pending user gets a new link. Earlier links are not revoked and keep working
        // until they expire.
        if (user is { Status: UserStatus.Pending })
            await SendLinkAsync(user, TokenType.AccountVerification, AccountVerificationLifetime, "verify-account", "VerifyAccount", "Verify your account", cancellationToken);

        return Result.Success();
    }

    public async Task<Result> VerifyAccountAsync(AccountVerificationRequest request, CancellationToken cancellationToken = default)
    {
        // The token's user is loaded in the same query, so the status can change without a second
        // lookup.
        var token = await FindValidTokenAsync(TokenType.AccountVerification, request.Token, cancellationToken);
        if (token == null)
            return Result.Invalid(new ValidationError("Invalid or expired verification token."));

        token.UsedAt = Now;
        // Only Pending becomes Active. A link for an inactive account is still used up, but the
        // account stays inactive.
        if (token.User.Status == UserStatus.Pending)
            token.User.Status = UserStatus.Active;
        await _context.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Answers success for unknown addresses too, so it tells nobody which addresses have accounts.
    /// </summary>
    public async Task<Result> SendResetPasswordEmailAsync(ForgotPasswordRequest request, CancellationToken cancellationToken = default)
    {
        var email = request.Email.Trim();
        var user = await _context.Users.FirstOrDefaultAsync(u => u.Email == email, cancellationToken);
        // Users of every status get a reset link, but a reset does not change the status, so
        // sign-in still rejects an account that is not active.
        if (user != null)
            await SendLinkAsync(user, TokenType.PasswordReset, PasswordResetLifetime, "reset-password", "ResetPassword", "Reset your password", cancellationToken);

        return Result.Success();
    }

    public async Task<Result> ResetPasswordAsync(ResetPasswordRequest request, CancellationToken cancellationToken = default)
    {
        // The length is checked before the token is looked up, so a password that is too short
        // leaves the token unused for another try.
        if (string.IsNullOrWhiteSpace(request.NewPassword) || request.NewPassword.Length < MinimumPasswordLength)
            return Result.Invalid(new ValidationError($"Password must be at least {MinimumPasswordLength} characters."));

        var token = await FindValidTokenAsync(TokenType.PasswordReset, request.Token, cancellationToken);
        if (token == null)
            return Result.Invalid(new ValidationError("Invalid or expired reset token."));

        // Only the hash changes. Open sessions and unused refresh tokens are left as they are.
        token.UsedAt = Now;
        token.User.HashedPassword = _passwordHasher.Hash(request.NewPassword);
        await _context.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    /// <summary>
    /// Ends the user's open sessions and uses up their refresh tokens, so neither the access token
    /// nor a refresh works afterwards.
    /// </summary>
    public async Task<Result> LogoutAsync(Guid userId, CancellationToken cancellationToken = default)
    {
        var now = Now;
        // Open sessions are the rows without EndedAt, and all of them are closed with the same
        // timestamp.
        var sessions = await _context.UserSessions
            .Where(s => s.UserId == userId && s.EndedAt == null)
            .ToListAsync(cancellationToken);
        foreach (var session in sessions)
            session.EndedAt = now;

        // Only refresh tokens are used up; pending MFA codes and mailed links stay valid.
        var refreshTokens = await _context.Tokens
            .Where(t => t.UserId == userId && t.Type == TokenType.Refresh && t.UsedAt == null)
            .ToListAsync(cancellationToken);
        foreach (var token in refreshTokens)
            token.UsedAt = now;

        // One save covers both changes, so sessions and refresh tokens are ended together or not
        // at all.
        await _context.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    private Task<User?> FindActiveUserAsync(Guid userId, CancellationToken cancellationToken)
    {
        // A user who is not Active is not found, and the role is loaded for the access token.
        return _context.Users
            .Include(u => u.RoleEntity)
            .FirstOrDefaultAsync(u => u.Id == userId && u.Status == UserStatus.Active, cancellationToken);
    }

    /// <summary>
    /// With the organization's MFA frequency "OnceEvery24Hours" (also the default without settings),
    /// MFA passed within the last 24 hours serves; any other frequency asks at every sign-in.
    /// </summary>
    private async Task<bool> RecentMfaServesAsync(User user, CancellationToken cancellationToken)
    {
        // Without a previous verification, or with one older than 24 hours, a code is always
        // required, whatever the frequency. A verification 23 hours ago can serve; one 25 hours
        // ago cannot.
        if (user.LastMfaVerifiedAt == null || Now - user.LastMfaVerifiedAt.Value > TimeSpan.FromHours(24))
            return false;

        // Takes the MfaFrequency of the user's organization settings row. With no row, or a null
        // value, the result is null and counts as OnceEvery24Hours.
        var frequency = await _context.OrganizationSettings
            .Where(s => s.OrganizationId == user.OrganizationId)
            .Select(s => s.MfaFrequency)
            .FirstOrDefaultAsync(cancellationToken);
        return (frequency ?? MfaOnceEvery24Hours) == MfaOnceEvery24Hours;
    }

    private async Task<Token?> FindValidTokenAsync(TokenType type, string? value, CancellationToken cancellationToken)
    {
        var now = Now;
        // Used and expired tokens are filtered out in the query, and the user is loaded so callers
        // can change the user directly.
        return await _context.Tokens
            .Include(t => t.User)
            .FirstOrDefaultAsync(t => t.Type == type && t.Value == value && t.UsedAt == null && t.ExpiresAt > now, cancellationToken);
    }

    /// <summary>
    /// Opens a session, marks the user active now and hands out an access and a refresh token.
    /// </summary>
    private async Task<TokenResponse> SignInAsync(User user, CancellationToken cancellationToken)
    {
        // This save also stores everything the calling flow has tracked, such as used tokens and
        // changed MFA flags, together with the new session and refresh token.
        var now = Now;
        user.LastAccessAt = now;
        _context.UserSessions.Add(new UserSession { Id = Guid.NewGuid(), UserId = user.Id, StartedAt = now });
        var refreshToken = AddRefreshToken(user.Id, now);
        await _context.SaveChangesAsync(cancellationToken);

        // The reported expiry is now plus AccessTokenMinutes; with 60 it is one hour after this
        // sign-in.
        return new TokenResponse(
            _jwtTokenService.GenerateAccessToken(user),
            refreshToken,
            now.AddMinutes(_jwtSettings.AccessTokenMinutes));
    }

    private string AddRefreshToken(Guid userId, DateTime now)
    {
        // The refresh token expires RefreshTokenDays after issue, so 7 gives one week. The row is
        // only tracked here, and the caller's save stores it.
        var value = _jwtTokenService.GenerateRefreshToken();
        _context.Tokens.Add(new Token
        {
            Id = Guid.NewGuid(),
            UserId = userId,
            Type = TokenType.Refresh,
            Value = value,
            ExpiresAt = now.AddDays(_jwtSettings.RefreshTokenDays)
        });
        return value;
    }

    private async Task SendMfaCodeAsync(User user, TokenType type, CancellationToken cancellationToken)
    {
        // The upper bound is exclusive, so codes run from 0 to 999999 and are padded to six
        // digits; 4821 becomes "004821".
        var code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
        _context.Tokens.Add(new Token
        {
            Id = Guid.NewGuid(),
            UserId = user.Id,
            Type = type,
            Value = code,
            ExpiresAt = Now.Add(MfaCodeLifetime)
        });
        // Saved before the mail is sent, so the code can be used even when the mail fails.
        await _context.SaveChangesAsync(cancellationToken);

        await SendAsync(user, "MfaCode", "Your sign-in code", new Dictionary<string, string> { ["{{Code}}"] = code }, cancellationToken);
    }

    private async Task SendLinkAsync(User user, TokenType type, TimeSpan lifetime, string page, string template, string subject, CancellationToken cancellationToken)
    {
        // The row takes the value and the expiry that GenerateVerificationToken returns for the
        // given lifetime.
        var (value, _, expiresAt) = _jwtTokenService.GenerateVerificationToken(user, lifetime);
        _context.Tokens.Add(new Token
        {
            Id = Guid.NewGuid(),
            UserId = user.Id,
            Type = type,
            Value = value,
            ExpiresAt = expiresAt
        });
        await _context.SaveChangesAsync(cancellationToken);

        // The raw value goes into {{Token}}, and Link places an escaped copy in the query string
        // of the page's URL.
        await SendAsync(user, template, subject, new Dictionary<string, string>
        {
            ["{{Link}}"] = _clientApp.Link(page, value),
            ["{{Token}}"] = value
        }, cancellationToken);
    }

    private async Task SendAsync(User user, string template, string subject, Dictionary<string, string> values, CancellationToken cancellationToken)
    {
        var body = await _templateLoader.LoadAsync("Auth", template, cancellationToken);
        // Only the user name is HTML-encoded; the other values are inserted as they are. With
        // EmailTemplateLoader a missing template gives an empty body, and that empty mail is still
        // sent.
        body = body.Replace("{{UserName}}", WebUtility.HtmlEncode(user.UserName ?? user.Email));
        foreach (var (key, value) in values)
            body = body.Replace(key, value);

        var result = await _emailService.SendAsync(user.Email, subject, body, cancellationToken);
        // A failed send is logged and not returned, so the flows that call this carry on as if the
        // mail went out.
        if (!result.Success)
            _logger.LogError("{Template} e-mail to {Email} failed: {Message}", template, user.Email, result.Message);
    }

    private void AddMfaAudit(User user, string action, DateTime now)
    {
        AuthenticatorService.AddMfaAudit(_context, user, action, user.Id, null, now);
    }
}
