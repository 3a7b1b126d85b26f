using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.Permissions.Queries.GetPermissionsByRoleId;

/// <summary>
/// A role with no permissions yet gets view-only defaults for every module, saved on this call.
/// </summary>
public record GetPermissionsByRoleIdQuery(Guid RoleId) : IRequest<Result<List<PermissionDto>>>;
