/*
 * Looks up one entity's fee schedule and returns it as a DTO wrapped in a Result. It checks that
 * the entity exists, then loads its schedule row, then counts that schedule's custom lines per
 * amount kind. A missing entity gives NotFound. An entity with no schedule row gets a success
 * filled with defaults, so callers can tell the two cases apart.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityFeeSchedules.Queries.GetEntityFeeSchedule;

public class GetEntityFeeScheduleQueryHandler(IApplicationDbContext context)
    : IRequestHandler<GetEntityFeeScheduleQuery, Ardalis.Result.Result<EntityFeeScheduleDto>>
{
    private readonly IApplicationDbContext _context = context;

    public async Task<Ardalis.Result.Result<EntityFeeScheduleDto>> Handle(
        GetEntityFeeScheduleQuery request,
        CancellationToken cancellationToken)
    {
        // This existence check must run before the schedule lookup, or a missing entity would
        // wrongly get the default schedule below.
        var entityExists = await _context.Entities
            .AnyAsync(e => e.Id == request.EntityId, cancellationToken);

        if (!entityExists)
            return Ardalis.Result.Result<EntityFeeScheduleDto>.NotFound();

        var config = await _context.EntityFeeSchedules
            .AsNoTracking()
            .FirstOrDefaultAsync(f => f.EntityId == request.EntityId, cancellationToken);

        // With no saved schedule, both strategies take the enum's default value, the percents and
        // file names are null, and both line counts are zero.
        if (config is null)
            return Ardalis.Result.Result<EntityFeeScheduleDto>.Success(
                new EntityFeeScheduleDto(
                    EntityId: request.EntityId,
                    BillableCommercialInStrategy: default,
                    BillableMedicarePercent: null,
                    BillableCustomFsFileName: null,
                    BillableCustomLineCount: 0,
                    ExpectedCommercialInStrategy: default,
                    ExpectedMedicarePercent: null,
                    ExpectedCustomFsFileName: null,
                    ExpectedCustomLineCount: 0));

        // The database groups and counts the lines, so only one small row per kind that exists
        // comes back, never the lines themselves.
        var customLineCounts = await _context.EntityFeeScheduleCustomLines
            .AsNoTracking()
            .Where(l => l.EntityFeeScheduleId == config.Id)
            .GroupBy(l => l.Kind)
            .Select(g => new { Kind = g.Key, Count = g.Count() })
            .ToListAsync(cancellationToken);

        var billableCount = customLineCounts
            .FirstOrDefault(c => c.Kind == EntityFeeScheduleAmountKind.Billable)?.Count ?? 0;
        // A kind with no lines is absent from the grouped list, so it falls back to 0.
        var expectedCount = customLineCounts
            .FirstOrDefault(c => c.Kind == EntityFeeScheduleAmountKind.Expected)?.Count ?? 0;

        // The arguments are passed by position, in the same billable-then-expected order as the
        // named arguments above.
        return Ardalis.Result.Result<EntityFeeScheduleDto>.Success(
            new EntityFeeScheduleDto(
                config.EntityId,
                config.BillableCommercialInStrategy,
                config.BillableMedicarePercent,
                config.BillableCustomFsFileName,
                billableCount,
                config.ExpectedCommercialInStrategy,
                config.ExpectedMedicarePercent,
                config.ExpectedCustomFsFileName,
                expectedCount));
    }
}
