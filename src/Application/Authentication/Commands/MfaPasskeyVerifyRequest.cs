namespace MeldaLix.Application.Authentication.Commands;

/// <summary>
/// Passkey is the single-use reset passkey an administrator generated for the user; it stands in
/// for the e-mailed code once.
/// </summary>
public record MfaPasskeyVerifyRequest(Guid UserId, string Passkey);
