/*
 * A MediatR request for one role by Id, answered by an Ardalis Result holding RoleDetailDto.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.Roles.Queries.GetRoleDetail;

public record GetRoleDetailQuery(Guid Id) : IRequest<Result<RoleDetailDto>>;
