using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Users.Commands.UpdateUser;

/// <summary>
/// A blank NewPassword keeps the password; ModuleIds replaces the user's module access.
/// </summary>
public record UpdateUserCommand(
    Guid Id,
    string UserName,
    string Email,
    Guid? OrganizationId = null,
    Guid? RoleId = null,
    UserStatus Status = UserStatus.Active,
    List<Guid>? ModuleIds = null,
    string? NewPassword = null) : IRequest<Result>;
