/*
 * Declares authenticator-app MFA management for one user: getting a key, adding an authenticator
 * from a create request, removing it, turning admin MFA enforcement on or off, issuing a reset
 * passkey and reading the MFA audit log. The admin methods take an optional performedByUserId and
 * reason so a caller can pass who acted and why.
 */
using Ardalis.Result;
using MeldaLix.Application.Authentication.Models.Authenticator;

namespace MeldaLix.Application.Common.Interfaces;

public interface IAuthenticatorService {
    Task<Result<MfaAuthenticatorTokenResponse>> GetAuthenticatorKeyAsync(ProfileUserIdRequest request, CancellationToken cancellationToken = default);
    Task<Result> AddAuthenticatorAsync(CreateMfaAuthTokenRequest request, CancellationToken cancellationToken = default);
    Task<Result> RemoveAuthenticatorAsync(ProfileUserIdRequest request, CancellationToken cancellationToken = default);
    Task<Result> SetAdminMfaEnforcementAsync(Guid userId, bool enabled, Guid? performedByUserId = null, string? reason = null, CancellationToken cancellationToken = default);
    Task<Result<GenerateResetPasskeyResponse>> GenerateResetPasskeyAsync(Guid userId, Guid? performedByUserId = null, string? reason = null, CancellationToken cancellationToken = default);
    Task<Result<List<MfaAuditLogEntry>>> GetMfaAuditLogsAsync(Guid userId, CancellationToken cancellationToken = default);
}
