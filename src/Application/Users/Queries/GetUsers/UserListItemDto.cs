/*
 * One row of the paged user list, with the organization and role names alongside their ids, the
 * module ids and the status.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Users.Queries.GetUsers;

public record UserListItemDto(
    Guid Id,
    string? UserName,
    string Email,
    Guid? OrganizationId,
    string? OrganizationName,
    Guid? RoleId,
    string? RoleName,
    List<Guid> ModuleIds,
    UserStatus Status) : AuditableListItemDto;
