/*
 * Asks for a single code by Id and returns the list query's DTO shape.
 */
using MeldaLix.Application.CptHcpcsCodes.Queries.GetCptHcpcsCodes;

namespace MeldaLix.Application.CptHcpcsCodes.Queries.GetCptHcpcsCodeById;

public record GetCptHcpcsCodeByIdQuery(Guid Id) : IRequest<CptHcpcsCodeDto>;
