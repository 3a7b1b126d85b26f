namespace MeldaLix.Application.Authentication.Commands.VerifyMfa;

/// <summary>
/// Code is the one e-mailed at sign-in or enrolment.
/// </summary>
public record MfaVerifyRequest(Guid UserId, string Code);
