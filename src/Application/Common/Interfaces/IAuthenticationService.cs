/*
 * Declares the account and sign-in operations of the application layer: password login, MFA checks
 * by code or by reset passkey, email one-time codes and email MFA enrollment, token refresh,
 * registration with a resendable verification email, account verification, password reset and
 * logout. Every operation returns an Ardalis Result, so callers read success or failure from the
 * result status. Only the login, both MFA verifications and refresh carry a TokenResponse on
 * success.
 */
using Ardalis.Result;
using MeldaLix.Application.Authentication.Commands;
using MeldaLix.Application.Authentication.Models;
using MeldaLix.Application.Authentication.Commands.RefreshToken;
using MeldaLix.Application.Authentication.Commands.Register;
using MeldaLix.Application.Authentication.Commands.ResendAccountVerificationEmail;
using MeldaLix.Application.Authentication.Commands.VerifyMfa;

namespace MeldaLix.Application.Common.Interfaces;

public interface IAuthenticationService {
    Task<Result<TokenResponse>> AuthenticateAsync(LoginRequest request, CancellationToken cancellationToken = default);
    Task<Result<TokenResponse>> VerifyMfaAsync(MfaVerifyRequest request, CancellationToken cancellationToken = default);
    Task<Result<TokenResponse>> VerifyMfaResetPasskeyAsync(MfaPasskeyVerifyRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the user id as a string, as EnrollMfaViaEmailAsync does, while LogoutAsync takes a
    /// Guid.
    /// </summary>
    Task<Result> SendMfaEmailOtpAsync(string userId, CancellationToken cancellationToken = default);
    Task<Result> EnrollMfaViaEmailAsync(string userId, CancellationToken cancellationToken = default);
    Task<Result<TokenResponse>> RefreshTokenAsync(RefreshTokenRequest request, CancellationToken cancellationToken = default);
    Task<Result> RegisterAsync(RegisterRequest request, CancellationToken cancellationToken = default);
    Task<Result> ResendAccountVerificationEmailAsync(ResendAccountVerificationEmailRequest request, CancellationToken cancellationToken = default);
    Task<Result> VerifyAccountAsync(AccountVerificationRequest request, CancellationToken cancellationToken = default);
    Task<Result> SendResetPasswordEmailAsync(ForgotPasswordRequest request, CancellationToken cancellationToken = default);
    Task<Result> ResetPasswordAsync(ResetPasswordRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Passes no token here, only the user id, so logout is keyed to the user.
    /// </summary>
    Task<Result> LogoutAsync(Guid userId, CancellationToken cancellationToken = default);
}
