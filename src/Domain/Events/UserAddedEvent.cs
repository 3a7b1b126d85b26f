using MediatR;

namespace MeldaLix.Domain.Events;

/// <summary>
/// A user was added. InviteToken and InviteExpiresAt are set only for a user invited to set their
/// own password.
/// </summary>
public record UserAddedEvent(
    Guid UserId,
    string UserName,
    string Email,
    string? InviteToken,
    DateTime? InviteExpiresAt,
    string? SenderName,
    string? AssignedRole,
    string? AssignedDepartment) : INotification;
