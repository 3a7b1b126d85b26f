/*
 * A role's id, name and optional description, with audit columns, for the role list.
 */
using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.Roles.Queries.GetRoles;

public record RoleDto(Guid Id, string Name, string? Description) : AuditableListItemDto;
