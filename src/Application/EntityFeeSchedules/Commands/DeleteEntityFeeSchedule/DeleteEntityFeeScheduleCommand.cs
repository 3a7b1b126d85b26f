using Ardalis.Result;
using AutoMapper;
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.EntityFeeSchedules.Commands.DeleteEntityFeeSchedule;

/// <summary>
/// Command to delete an existing entity feeschedule.
/// </summary>
public record DeleteEntityFeeScheduleCommand(Guid EntityId) : IRequest<Result>;
