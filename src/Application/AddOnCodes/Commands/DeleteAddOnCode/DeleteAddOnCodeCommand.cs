/*
 * MediatR request naming by Guid the add-on code to delete, returning nothing.
 */
using MediatR;

namespace MeldaLix.Application.AddOnCodes.Commands.DeleteAddOnCode;

public record DeleteAddOnCodeCommand(Guid Id) : IRequest;
