/*
 * Creates a fee schedule from a create command and returns its new Id. An optional adopt code is
 * first resolved to an existing schedule's Id with a read-only lookup. The request's values are
 * then normalized into a new FeeSchedule entity, which is added to the context and saved in one
 * call.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using MediatR;

namespace MeldaLix.Application.FeeSchedules.Commands.CreateFeeSchedule;

public class CreateFeeScheduleCommandHandler : IRequestHandler<CreateFeeScheduleCommand, Guid>
{
    private readonly IApplicationDbContext _context;

    public CreateFeeScheduleCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Guid> Handle(CreateFeeScheduleCommand request, CancellationToken cancellationToken)
    {
        // The adopt value is a schedule code, not an Id: it is trimmed and matched on
        // ScheduleCode. If no schedule has that code, the new entity is saved with no adopted
        // schedule instead of failing.
        Guid? adoptFeeScheduleId = null;
        if (!string.IsNullOrWhiteSpace(request.AdoptFeeScheduleId))
        {
            var code = request.AdoptFeeScheduleId!.Trim();
            var adoptSource = await _context.FeeSchedules
                .AsNoTracking()
                .FirstOrDefaultAsync(f => f.ScheduleCode == code, cancellationToken);
            adoptFeeScheduleId = adoptSource?.Id;
        }

        // Blank or whitespace-only text becomes null and other text is trimmed. Years and quarters
        // are deduplicated and sorted, so Years [2025, 2024, 2025] is stored as [2024, 2025].
        var entity = new FeeSchedule
        {
            Id = Guid.NewGuid(),
            ScheduleCode = string.IsNullOrWhiteSpace(request.ScheduleCode) ? null : request.ScheduleCode.Trim(),
            Category = request.Category,
            State = string.IsNullOrWhiteSpace(request.State) ? null : request.State.Trim(),
            GeoType = request.GeoType,
            GeoCode = string.IsNullOrWhiteSpace(request.GeoCode) ? null : request.GeoCode.Trim(),
            GeoName = string.IsNullOrWhiteSpace(request.GeoName) ? null : request.GeoName.Trim(),
            BillingType = request.BillingType,
            Years = request.Years.Distinct().OrderBy(y => y).ToList(),
            Quarters = request.Quarters.Distinct().OrderBy(q => q).ToList(),
            CalculationModel = request.CalculationModel,
            AdoptFeeScheduleId = adoptFeeScheduleId,
            MultiplierPct = request.MultiplierPct,
            FallbackCategory = request.FallbackCategory,
            Status = request.Status,
            Source = string.IsNullOrWhiteSpace(request.Source) ? null : request.Source.Trim(),
            Notes = string.IsNullOrWhiteSpace(request.Notes) ? null : request.Notes.Trim(),
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = null
        };

        _context.FeeSchedules.Add(entity);
        await _context.SaveChangesAsync(cancellationToken);

        return entity.Id;
    }
}
