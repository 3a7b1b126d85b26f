/*
 * MediatR query fetching one add-on code by Guid, answered with an AddOnCodeDto.
 */
using MediatR;
using MeldaLix.Application.AddOnCodes.Queries.GetAddOnCodes;

namespace MeldaLix.Application.AddOnCodes.Queries.GetAddOnCodeById;

public record GetAddOnCodeByIdQuery(Guid Id) : IRequest<AddOnCodeDto>;
