namespace MeldaLix.Application.Authentication.Commands;

/// <summary>
/// Token is the one mailed by the forgotten-password request.
/// </summary>
public record ResetPasswordRequest(string Token, string NewPassword);
