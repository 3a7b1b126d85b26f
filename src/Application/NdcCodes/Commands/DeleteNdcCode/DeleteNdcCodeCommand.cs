/*
 * MediatR request to delete one NDC code by its Guid; it returns no value.
 */
using MediatR;

namespace MeldaLix.Application.NdcCodes.Commands.DeleteNdcCode;

public record DeleteNdcCodeCommand(Guid Id) : IRequest;
