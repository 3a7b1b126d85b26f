/*
 * Issues authenticator keys, confirms them with an app's code, removes them, sets the
 * administrator MFA flag, issues reset passkeys and lists a user's MFA audit trail. A new key is
 * stored only as a setup Token that expires, and it reaches the user only when
 * AddAuthenticatorAsync checks a code against the newest pending token. Each write method loads
 * the user by id and returns NotFound if there is none. It then stages its entities on the shared
 * context and commits them with one SaveChangesAsync, so a change and its audit row, where there
 * is one, are saved together.
 */
using System.Security.Cryptography;
using Ardalis.Result;
using MeldaLix.Application.Authentication.Models.Authenticator;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using OtpNet;

namespace MeldaLix.Infrastructure.Identity;

/// <summary>
/// Authenticator apps (TOTP), the administrator's MFA requirement and reset passkeys. A key handed
/// out waits as an AuthenticatorSetup token until a code of the app confirms it; each change is
/// written to the MFA audit log with who made it (the signed-in caller unless named) and why.
/// </summary>
public class AuthenticatorService : IAuthenticatorService
{
    /// <summary>
    /// Shown by authenticator apps beside the account, through the otpauth URI built in
    /// GetAuthenticatorKeyAsync.
    /// </summary>
    private const string Issuer = "MeldaLix";
    /// <summary>
    /// A key handed out can be confirmed only until this runs out; AddAuthenticatorAsync skips
    /// setup tokens whose ExpiresAt has passed.
    /// </summary>
    private static readonly TimeSpan SetupLifetime = TimeSpan.FromMinutes(30);
    /// <summary>
    /// Sets the stored passkey token's ExpiresAt, which GenerateResetPasskeyAsync also returns to
    /// the caller.
    /// </summary>
    private static readonly TimeSpan ResetPasskeyLifetime = TimeSpan.FromHours(24);

    private readonly IApplicationDbContext _context;
    private readonly IUser _user;
    private readonly TimeProvider _timeProvider;

    public AuthenticatorService(IApplicationDbContext context, IUser user, TimeProvider timeProvider)
    {
        _context = context;
        _user = user;
        _timeProvider = timeProvider;
    }

    /// <summary>
    /// Every timestamp and expiry here comes from the injected TimeProvider, so a substituted
    /// provider controls them all.
    /// </summary>
    private DateTime Now => _timeProvider.GetUtcNow().UtcDateTime;

    /// <summary>
    /// The signed-in caller as a GUID, or null when IUser.Id is missing or not a GUID; it becomes
    /// PerformedByUserId in the audit rows.
    /// </summary>
    private Guid? CallerId => Guid.TryParse(_user.Id, out var id) ? id : null;

    /// <summary>
    /// Whether the code is the one the app with this key shows now (or one step before or after).
    /// </summary>
    public static bool IsValidCode(string key, string? code, DateTime now)
    {
        // A blank code fails before the Base32 key is decoded, and surrounding spaces are trimmed.
        // The RfcSpecifiedNetworkDelay window also accepts one step before and after the current
        // one; with 30-second steps, a code shown at 12:00:20 still passes at 12:00:45.
        return !string.IsNullOrWhiteSpace(code)
               && new Totp(Base32Encoding.ToBytes(key)).VerifyTotp(now, code.Trim(), out _, VerificationWindow.RfcSpecifiedNetworkDelay);
    }

    /// <summary>
    /// Only stages the row on the given context, so nothing is written until the caller saves; the
    /// organization and target are taken from the user passed in.
    /// </summary>
    public static void AddMfaAudit(IApplicationDbContext context, User user, string action, Guid? performedByUserId, string? reason, DateTime now)
    {
        context.MfaAuditLogs.Add(new MfaAuditLog
        {
            Id = Guid.NewGuid(),
            OrganizationId = user.OrganizationId,
            Action = action,
            PerformedByUserId = performedByUserId,
            TargetUserId = user.Id,
            Reason = reason,
            PerformedAt = now
        });
    }

    public async Task<Result<MfaAuthenticatorTokenResponse>> GetAuthenticatorKeyAsync(ProfileUserIdRequest request, CancellationToken cancellationToken = default)
    {
        var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == request.UserId, cancellationToken);
        if (user == null)
            return Result.NotFound();

        // 20 random bytes give a 160-bit key, 32 Base32 characters long. The user row is
        // untouched; each call adds another setup token, and earlier ones stay in the table until
        // they expire.
        var key = Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20));
        AddToken(user.Id, TokenType.AuthenticatorSetup, key, SetupLifetime);
        await _context.SaveChangesAsync(cancellationToken);

        // The raw key is for typing into an app by hand, and the otpauth URI, labelled with the
        // user's email, is for a QR code.
        return Result.Success(new MfaAuthenticatorTokenResponse(key, new OtpUri(OtpType.Totp, key, user.Email, Issuer).ToString()));
    }

    /// <summary>
    /// Takes the newest key handed out to the user once the app's code for it is right, and turns
    /// the user's MFA on.
    /// </summary>
    public async Task<Result> AddAuthenticatorAsync(CreateMfaAuthTokenRequest request, CancellationToken cancellationToken = default)
    {
        var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == request.UserId, cancellationToken);
        if (user == null)
            return Result.NotFound();

        var now = Now;
        // The lifetime is fixed, so the latest ExpiresAt is the most recently issued key. Once a
        // newer key is issued, codes from an app set up with an earlier key no longer confirm.
        var setup = await _context.Tokens
            .Where(t => t.UserId == user.Id && t.Type == TokenType.AuthenticatorSetup && t.UsedAt == null && t.ExpiresAt > now)
            .OrderByDescending(t => t.ExpiresAt)
            .FirstOrDefaultAsync(cancellationToken);
        // A missing pending key and a wrong code give the same validation error.
        if (setup == null || !IsValidCode(setup.Value, request.Code, now))
            return Result.Invalid(new ValidationError("Invalid authenticator code."));

        // Setting UsedAt takes this token out of the pending query, so the same key cannot be
        // confirmed twice.
        setup.UsedAt = now;
        user.AuthenticatorKey = setup.Value;
        user.IsTwoFactorEnabled = true;
        user.MfaEnrolledAt = now;
        AddMfaAudit(_context, user, "AuthenticatorAdded", CallerId, null, now);
        await _context.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    public async Task<Result> RemoveAuthenticatorAsync(ProfileUserIdRequest request, CancellationToken cancellationToken = default)
    {
        var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == request.UserId, cancellationToken);
        if (user == null)
            return Result.NotFound();

        // All three enrollment fields are cleared together, leaving no key, MFA off and no
        // enrollment time.
        user.AuthenticatorKey = null;
        user.IsTwoFactorEnabled = false;
        user.MfaEnrolledAt = null;
        AddMfaAudit(_context, user, "AuthenticatorRemoved", CallerId, null, Now);
        await _context.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    public async Task<Result> SetAdminMfaEnforcementAsync(Guid userId, bool enabled, Guid? performedByUserId = null, string? reason = null, CancellationToken cancellationToken = default)
    {
        var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        if (user == null)
            return Result.NotFound();

        // Only the administrator flag changes; the user's own authenticator fields stay as they
        // are. The audit row names an explicit performer if given, else the caller.
        user.IsAdmin2FaConfigured = enabled;
        AddMfaAudit(_context, user, enabled ? "AdminMfaEnabled" : "AdminMfaDisabled", performedByUserId ?? CallerId, reason, Now);
        await _context.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    public async Task<Result<GenerateResetPasskeyResponse>> GenerateResetPasskeyAsync(Guid userId, Guid? performedByUserId = null, string? reason = null, CancellationToken cancellationToken = default)
    {
        var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        if (user == null)
            return Result.NotFound();

        // 8 random bytes become 16 uppercase hex characters.
        var passkey = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
        var token = AddToken(user.Id, TokenType.MfaResetPasskey, passkey, ResetPasskeyLifetime);
        AddMfaAudit(_context, user, "ResetPasskeyGenerated", performedByUserId ?? CallerId, reason, Now);
        await _context.SaveChangesAsync(cancellationToken);
        return Result.Success(new GenerateResetPasskeyResponse(passkey, token.ExpiresAt));
    }

    public async Task<Result<List<MfaAuditLogEntry>>> GetMfaAuditLogsAsync(Guid userId, CancellationToken cancellationToken = default)
    {
        // An unknown user gets NotFound; a known user with no entries gets an empty list.
        if (!await _context.Users.AnyAsync(u => u.Id == userId, cancellationToken))
            return Result.NotFound();

        return Result.Success(await _context.MfaAuditLogs.AsNoTracking()
            .Where(l => l.TargetUserId == userId)
            .OrderByDescending(l => l.PerformedAt)
            .Select(l => new MfaAuditLogEntry(l.Id, l.Action, l.PerformedByUserId, l.Reason, l.PerformedAt))
            .ToListAsync(cancellationToken));
    }

    /// <summary>
    /// Stages a token expiring at Now plus lifetime without saving; callers save, and the returned
    /// entity lets them read ExpiresAt.
    /// </summary>
    private Token AddToken(Guid userId, TokenType type, string value, TimeSpan lifetime)
    {
        var token = new Token { Id = Guid.NewGuid(), UserId = userId, Type = type, Value = value, ExpiresAt = Now.Add(lifetime) };
        _context.Tokens.Add(token);
        return token;
    }
}
