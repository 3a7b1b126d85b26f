/*
 * Asks for one fee schedule's details by its id.
 */
using MediatR;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleById;

public record GetFeeScheduleByIdQuery(Guid Id) : IRequest<FeeScheduleDetailDto>;
