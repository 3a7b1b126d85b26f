/*
 * Applies an update command to an existing fee schedule: loads the row by its Id, turns an
 * optional adopt-source schedule code into that schedule's Id, overwrites every editable field
 * from the request, and saves. A missing row raises NotFoundException before any field changes.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FeeSchedules.Commands.UpdateFeeSchedule;

public class UpdateFeeScheduleCommandHandler : IRequestHandler<UpdateFeeScheduleCommand>
{
    private readonly IApplicationDbContext _context;

    public UpdateFeeScheduleCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task Handle(UpdateFeeScheduleCommand request, CancellationToken cancellationToken)
    {
        // FindAsync returns a tracked entity, so the assignments below are picked up by
        // SaveChangesAsync without an explicit update call.
        var entity = await _context.FeeSchedules
            .FindAsync(new object[] { request.Id }, cancellationToken);

        if (entity == null)
            throw new NotFoundException(nameof(FeeSchedule), request.Id);

        // Resolve adopt-source GUID (nullable — non-adopt schedules skip this)
        Guid? resolvedAdoptId = null;
        if (!string.IsNullOrWhiteSpace(request.AdoptFeeScheduleId))
        {
            // Only the source's Id is read, so it is fetched without tracking; a trimmed code
            // matching no ScheduleCode leaves resolvedAdoptId null.
            var adoptSource = await _context.FeeSchedules
                .AsNoTracking()
                .FirstOrDefaultAsync(f => f.ScheduleCode == request.AdoptFeeScheduleId.Trim(), cancellationToken);

            resolvedAdoptId = adoptSource?.Id;
        }

        // Blank or whitespace-only text is stored as null rather than empty, and kept values are
        // trimmed.
        entity.ScheduleCode        = string.IsNullOrWhiteSpace(request.ScheduleCode) ? null : request.ScheduleCode.Trim();
        entity.Category            = request.Category;
        entity.State               = string.IsNullOrWhiteSpace(request.State) ? null : request.State.Trim();
        entity.GeoType             = request.GeoType;
        entity.GeoCode             = string.IsNullOrWhiteSpace(request.GeoCode) ? null : request.GeoCode.Trim();
        entity.GeoName             = string.IsNullOrWhiteSpace(request.GeoName) ? null : request.GeoName.Trim();
        entity.BillingType         = request.BillingType;
        // Lists are deduplicated and sorted ascending, e.g. 3, 1, 3 becomes 1, 3.
        entity.Years               = request.Years.Distinct().OrderBy(y => y).ToList();
        entity.Quarters            = request.Quarters.Distinct().OrderBy(q => q).ToList();
        entity.CalculationModel    = request.CalculationModel;
        // Assigned unconditionally, so a request without an adopt code clears any earlier
        // adoption.
        entity.AdoptFeeScheduleId  = resolvedAdoptId;
        entity.MultiplierPct       = request.MultiplierPct;
        entity.FallbackCategory    = request.FallbackCategory;
        entity.Status              = request.Status;
        entity.Source              = string.IsNullOrWhiteSpace(request.Source) ? null : request.Source.Trim();
        entity.Notes               = string.IsNullOrWhiteSpace(request.Notes) ? null : request.Notes.Trim();
        entity.UpdatedAt           = DateTime.UtcNow;

        await _context.SaveChangesAsync(cancellationToken);
    }
}
