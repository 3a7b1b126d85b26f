/*
 * MediatR request naming one location by Id for deletion; the reply is a plain Result.
 */
namespace MeldaLix.Application.EntityLocations.Commands.DeleteEntityLocation;

using Ardalis.Result;
using MediatR;

public record DeleteEntityLocationCommand(Guid Id) : IRequest<Result>;
