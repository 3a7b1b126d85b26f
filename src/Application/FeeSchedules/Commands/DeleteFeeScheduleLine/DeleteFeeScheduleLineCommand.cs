/*
 * Request to delete one fee schedule line by id, returning nothing.
 */
using MediatR;

namespace MeldaLix.Application.FeeSchedules.Commands.DeleteFeeScheduleLine;

public record DeleteFeeScheduleLineCommand(Guid Id) : IRequest;
