/*
 * One MFA audit record: action, optional acting user, reason, time.
 */
namespace MeldaLix.Application.Authentication.Models.Authenticator;

public record MfaAuditLogEntry(
    Guid Id,
    string Action,
    Guid? PerformedByUserId,
    string? Reason,
    DateTime PerformedAt);
