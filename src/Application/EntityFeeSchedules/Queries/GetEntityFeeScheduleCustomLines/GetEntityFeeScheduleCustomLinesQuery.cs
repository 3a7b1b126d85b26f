/*
 * MediatR request for one entity's custom fee schedule lines of a single amount kind, answered
 * with a Result that wraps a list of line DTOs.
 */
using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.EntityFeeSchedules.Queries.GetEntityFeeScheduleCustomLines;

public record GetEntityFeeScheduleCustomLinesQuery(
    Guid EntityId,
    EntityFeeScheduleAmountKind Kind)
    : IRequest<Result<List<EntityFeeScheduleCustomLineDto>>>;
