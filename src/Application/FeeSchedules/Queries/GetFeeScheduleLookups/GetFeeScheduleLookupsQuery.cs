/*
 * Parameterless MediatR request that is answered with a FeeScheduleLookupsDto.
 */
using MediatR;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLookups;

public record GetFeeScheduleLookupsQuery : IRequest<FeeScheduleLookupsDto>;
