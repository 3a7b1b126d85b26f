/*
 * One user's editable detail: name, email, organization, role, module ids, status and last access
 * time, with audit columns.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Users.Queries.GetUserDetail;

public record UserDetailDto(
    Guid Id,
    string? UserName,
    string Email,
    Guid? OrganizationId,
    Guid? RoleId,
    List<Guid> ModuleIds,
    UserStatus Status,
    DateTime? LastAccessAt) : AuditableDetailDto;
