/*
 * Declares a parameterless MediatR request whose response is a list of identifier and display-name
 * pairs.
 */
using MeldaLix.Domain.Entities;
using MediatR;

namespace MeldaLix.Application.EntityFeeSchedules.Queries.GetAvailableEntitiesForFeeSchedule;

public record AvailableEntityDto(Guid Id, string DisplayName);

public record GetAvailableEntitiesForFeeScheduleQuery : IRequest<List<AvailableEntityDto>>;
