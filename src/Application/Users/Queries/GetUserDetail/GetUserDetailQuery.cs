/*
 * Asks for one user's detail by id, wrapped in a Result.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.Users.Queries.GetUserDetail;

public record GetUserDetailQuery(Guid Id) : IRequest<Result<UserDetailDto>>;
