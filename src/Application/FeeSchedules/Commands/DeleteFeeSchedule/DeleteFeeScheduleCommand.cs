/*
 * Request to delete one fee schedule by id, answered with a Result.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.FeeSchedules.Commands.DeleteFeeSchedule;

public record DeleteFeeScheduleCommand(Guid Id) : IRequest<Result>;
