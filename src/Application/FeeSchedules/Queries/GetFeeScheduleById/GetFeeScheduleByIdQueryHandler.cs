/*
 * Loads one fee schedule by id, together with its lines sorted by CPT/HCPCS code and the schedule
 * it adopts, then looks up a display name for its creator and copies everything into a detail DTO.
 * The schedule query runs first; the user lookup runs only if the creator field holds a GUID.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLines;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleById;

public class GetFeeScheduleByIdQueryHandler : IRequestHandler<GetFeeScheduleByIdQuery, FeeScheduleDetailDto>
{
    private readonly IApplicationDbContext _context;

    public GetFeeScheduleByIdQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<FeeScheduleDetailDto> Handle(GetFeeScheduleByIdQuery request, CancellationToken cancellationToken)
    {
        // The query is read-only, so nothing is tracked. The filtered Include sorts the lines in
        // the database. An unknown id throws NotFoundException rather than returning null.
        var entity = await _context.FeeSchedules
            .AsNoTracking()
            .Include(f => f.Lines.OrderBy(l => l.CptHcpcs))
            .Include(f => f.AdoptFeeSchedule)
            .FirstOrDefaultAsync(f => f.Id == request.Id, cancellationToken)
            ?? throw new NotFoundException(nameof(FeeSchedule), request.Id);

        // The name stays null unless CreatedBy parses as a GUID. For example, a non-GUID value
        // such as "system" never triggers the user lookup.
        string? createdByName = null;
        if (!string.IsNullOrWhiteSpace(entity.CreatedBy) && Guid.TryParse(entity.CreatedBy, out var creatorId))
        {
            // The query uses UserName, or Email if UserName is blank. It returns null when no user
            // has that id.
            createdByName = await _context.Users
                .Where(u => u.Id == creatorId)
                .Select(u => string.IsNullOrWhiteSpace(u.UserName) ? u.Email : u.UserName)
                .FirstOrDefaultAsync(cancellationToken);
        }


        // The adopted schedule code is null when the schedule adopts none. Lines keep the order
        // set by the Include.
        return new FeeScheduleDetailDto(
            entity.Id,
            entity.ScheduleCode,
            entity.Category,
            entity.State,
            entity.GeoType,
            entity.GeoCode,
            entity.GeoName,
            entity.BillingType,
            entity.Years,
            entity.Quarters,
            entity.CalculationModel,
            entity.AdoptFeeSchedule?.ScheduleCode,
            entity.MultiplierPct,
            entity.FallbackCategory,
            entity.Status,
            entity.Source,
            entity.Notes,
            entity.Lines.Select(l => new FeeScheduleLineDto(
                l.Id,
                l.FeeScheduleId,
                l.Zip,
                l.CptHcpcs,
                l.Modifier,
                l.FeeAmount,
                l.Rv,
                l.PctcIndicator,
                l.Fee50th,
                l.Fee60th,
                l.Fee70th,
                l.Fee75th,
                l.Fee80th,
                l.Fee85th,
                l.Fee90th,
                l.Fee95th
            )).ToList())
        {
            // The audit fields are set outside the positional constructor arguments.
            CreatedAt = entity.CreatedAt,
            UpdatedAt = entity.UpdatedAt,
            CreatedByName = createdByName
        };
    }
}
