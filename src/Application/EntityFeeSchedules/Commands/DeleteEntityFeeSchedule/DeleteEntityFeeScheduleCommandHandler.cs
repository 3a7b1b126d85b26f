/*
 * Deletes the fee schedule attached to an entity, found by EntityId rather than by the schedule's
 * own key, and returns NotFound when the entity has no schedule.
 */
namespace MeldaLix.Application.EntityFeeSchedules.Commands.DeleteEntityFeeSchedule;

using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;
using Ardalis.Result;
using FluentValidation;
using MediatR;

public class DeleteEntityFeeScheduleCommandHandler : IRequestHandler<DeleteEntityFeeScheduleCommand, Result>
{
    private readonly IApplicationDbContext _context;

    public DeleteEntityFeeScheduleCommandHandler(IApplicationDbContext context) => _context = context;

    public async Task<Result> Handle(DeleteEntityFeeScheduleCommand request, CancellationToken cancellationToken)
    {
        // The query is tracked, unlike the read handler, so Remove and SaveChangesAsync act on
        // this same instance; only the first match is removed.
        var schedule = await _context.EntityFeeSchedules
            .FirstOrDefaultAsync(f => f.EntityId == request.EntityId, cancellationToken);

        if (schedule is null) return Result.NotFound();

        _context.EntityFeeSchedules.Remove(schedule);
        await _context.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
