using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Users.Commands.CreateUser;

/// <summary>
/// Without a password the user is invited: the set-password link is mailed to them.
/// InviterUserId names the sender in that mail.
/// </summary>
public record CreateUserCommand(
    string UserName,
    string Email,
    Guid? OrganizationId = null,
    Guid? RoleId = null,
    UserStatus Status = UserStatus.Pending,
    List<Guid>? ModuleIds = null,
    string? Password = null,
    Guid? InviterUserId = null) : IRequest<Result<Guid>>;
