/*
 * MediatR request for one entity's fee schedule, answered with a Result that wraps the DTO.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.EntityFeeSchedules.Queries.GetEntityFeeSchedule;

public record GetEntityFeeScheduleQuery(Guid EntityId) : IRequest<Result<EntityFeeScheduleDto>>;
