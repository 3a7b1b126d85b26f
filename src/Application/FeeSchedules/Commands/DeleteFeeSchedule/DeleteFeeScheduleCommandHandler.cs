/*
 * Deletes a fee schedule by id as a MediatR request and returns an Ardalis Result. It loads the
 * schedule and returns NotFound if it is absent. It then counts the schedules that adopt it and
 * the applicability rules that point at it, and any non-zero count returns a Conflict naming those
 * blockers. Otherwise it removes the schedule's lines and the schedule in one SaveChanges call,
 * and a DbUpdateException also becomes a Conflict.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace MeldaLix.Application.FeeSchedules.Commands.DeleteFeeSchedule;

public class DeleteFeeScheduleCommandHandler : IRequestHandler<DeleteFeeScheduleCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly ILogger<DeleteFeeScheduleCommandHandler> _logger;

    public DeleteFeeScheduleCommandHandler(
        IApplicationDbContext context,
        ILogger<DeleteFeeScheduleCommandHandler> logger)
    {
        _context = context;
        _logger = logger;
    }

    public async Task<Result> Handle(DeleteFeeScheduleCommand request, CancellationToken cancellationToken)
    {
        var entity = await _context.FeeSchedules
            .FirstOrDefaultAsync(f => f.Id == request.Id, cancellationToken);

        if (entity == null)
        {
            _logger.LogWarning(
                "DeleteFeeSchedule: fee schedule {FeeScheduleId} not found",
                request.Id);
            return Result.NotFound();
        }

        // Falls back to the id text when ScheduleCode is null, so the messages and logs below
        // always name the schedule.
        var displayName = entity.ScheduleCode ?? request.Id.ToString();

        // Pre-check blocking references so the user gets a clear message instead of
        // a generic FK constraint error.
        var adoptedByCount = await _context.FeeSchedules
            .CountAsync(f => f.AdoptFeeScheduleId == request.Id, cancellationToken);
        // Both counts run before anything is marked for removal, so a blocked delete leaves
        // nothing pending in the context.
        var ruleCount = await _context.FeeScheduleApplicabilityRules
            .CountAsync(r => r.PrimaryFeeScheduleId == request.Id, cancellationToken);

        // Each non-zero count adds one phrase; for example, 2 adopters and 0 rules give a message
        // listing only "2 other fee schedule(s) that adopt this one".
        var blockers = new List<string>();
        if (adoptedByCount > 0)
            blockers.Add($"{adoptedByCount} other fee schedule(s) that adopt this one");
        if (ruleCount > 0)
            blockers.Add($"{ruleCount} applicability rule(s)");

        if (blockers.Count > 0)
        {
            var message =
                $"Cannot delete fee schedule '{displayName}' — it is referenced by {string.Join(", ", blockers)}. " +
                $"Remove or reassign these records first.";
            _logger.LogError(
                "DeleteFeeSchedule blocked by FK references. FeeScheduleId: {FeeScheduleId}, AdoptedByOtherSchedules: {Adopted}, ApplicabilityRules: {Rules}",
                request.Id, adoptedByCount, ruleCount);
            return Result.Conflict(message);
        }

        try
        {
            // Explicit line delete so we don't depend on cascade config.
            var lines = await _context.FeeScheduleLines
                .Where(l => l.FeeScheduleId == request.Id)
                .ToListAsync(cancellationToken);
            _context.FeeScheduleLines.RemoveRange(lines);

            // The removals are only tracked here, and the SaveChangesAsync below writes the line
            // deletes and the schedule delete together; an empty line list adds no deletes.
            _context.FeeSchedules.Remove(entity);
            await _context.SaveChangesAsync(cancellationToken);

            _logger.LogInformation(
                "DeleteFeeSchedule succeeded. FeeScheduleId: {FeeScheduleId}, Code: {Code}, LinesRemoved: {Lines}",
                request.Id, displayName, lines.Count);
            return Result.Success();
        }
        catch (DbUpdateException ex)
        {
            // References created after the pre-check, or ones the two counts don't cover, can
            // still fail the save; the log records the inner exception's type and message when
            // there is one, else the outer message.
            _logger.LogError(ex,
                "DeleteFeeSchedule failed at SaveChanges. FeeScheduleId: {FeeScheduleId}, InnerType: {InnerType}, InnerMessage: {InnerMessage}",
                request.Id,
                ex.InnerException?.GetType().FullName ?? "(none)",
                ex.InnerException?.Message ?? ex.Message);
            return Result.Conflict(
                $"Cannot delete fee schedule '{displayName}' — it is still referenced by related records.");
        }
    }
}
