/*
 * Lists entities that have no fee-schedule row yet, as id and legal-name pairs sorted by legal
 * name.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityFeeSchedules.Queries.GetAvailableEntitiesForFeeSchedule;

public class GetAvailableEntitiesForFeeScheduleQueryHandler : IRequestHandler<GetAvailableEntitiesForFeeScheduleQuery, List<AvailableEntityDto>>
{
    private readonly IApplicationDbContext _context;

    public GetAvailableEntitiesForFeeScheduleQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<List<AvailableEntityDto>> Handle(GetAvailableEntitiesForFeeScheduleQuery request, CancellationToken cancellationToken)
    {
        // AsNoTracking suits this projection-only read; the Any check drops every entity already
        // referenced by a fee schedule.
        return await _context.Entities.AsNoTracking()
            .Where(e => !_context.EntityFeeSchedules.Any(f => f.EntityId == e.Id))
            .OrderBy(e => e.LegalName)
            .Select(e => new AvailableEntityDto(e.Id, e.LegalName))
            .ToListAsync(cancellationToken);
    }
}
