/*
 * MediatR request to delete the ICD code with the given Id, returning no value.
 */
using MediatR;

namespace MeldaLix.Application.IcdCodes.Commands.DeleteIcdCode;

public record DeleteIcdCodeCommand(Guid Id) : IRequest;
