/*
 * MediatR query for one NDC code by Guid, answered with an NdcCodeDto.
 */
using MeldaLix.Application.NdcCodes.Queries.GetNdcCodes;
using MediatR;

namespace MeldaLix.Application.NdcCodes.Queries.GetNdcCodeById;

public record GetNdcCodeByIdQuery(Guid Id) : IRequest<NdcCodeDto>;
