/*
 * Purpose of a Token: refresh, account verification, password reset, or one of four MFA steps.
 */
namespace MeldaLix.Domain.Enums;

public enum TokenType
{
    Refresh = 1,
    AccountVerification = 2,
    PasswordReset = 3,
    MfaCode = 4,
    MfaEnrollment = 5,
    MfaResetPasskey = 6,
    AuthenticatorSetup = 7
}
