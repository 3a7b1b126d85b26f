/*
 * Asks to delete the user with this id, answered with a plain Result.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.Users.Commands.DeleteUser;

public record DeleteUserCommand(Guid Id) : IRequest<Result>;
