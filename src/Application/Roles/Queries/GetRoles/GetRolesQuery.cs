using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.Roles.Queries.GetRoles;

/// <summary>
/// With an OrganizationId, the shared roles and that organization's own; without, every role.
/// </summary>
public record GetRolesQuery(
    Guid? OrganizationId = null,
    int PageNumber = 1,
    int PageSize = 10) : IRequest<PaginatedList<RoleDto>>;
