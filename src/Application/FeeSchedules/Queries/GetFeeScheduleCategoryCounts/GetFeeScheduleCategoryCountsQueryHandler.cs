using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleCategoryCounts;

/// <summary>
/// Counts fee schedules per payer category for PFS, IPPS, OPPS and ASC. Categories outside these
/// four are counted by the query but not returned.
/// </summary>
public class GetFeeScheduleCategoryCountsQueryHandler : IRequestHandler<GetFeeScheduleCategoryCountsQuery, FeeScheduleCategoryCountsDto>
{
    private readonly IApplicationDbContext _context;

    public GetFeeScheduleCategoryCountsQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<FeeScheduleCategoryCountsDto> Handle(GetFeeScheduleCategoryCountsQuery request, CancellationToken cancellationToken)
    {
        // Grouping runs in the database, so one round trip returns at most one row per category
        // rather than every schedule.
        var counts = await _context.FeeSchedules
            .AsNoTracking()
            .GroupBy(f => f.Category)
            .Select(g => new { Category = g.Key, Count = g.Count() })
            .ToListAsync(cancellationToken);

        // A category with no schedules has no group row, so the null-conditional with ?? 0 reports
        // zero instead of throwing.
        return new FeeScheduleCategoryCountsDto(
            counts.FirstOrDefault(c => c.Category == FeeScheduleCategory.PFS)?.Count ?? 0,
            counts.FirstOrDefault(c => c.Category == FeeScheduleCategory.IPPS)?.Count ?? 0,
            counts.FirstOrDefault(c => c.Category == FeeScheduleCategory.OPPS)?.Count ?? 0,
            counts.FirstOrDefault(c => c.Category == FeeScheduleCategory.ASC)?.Count ?? 0);
    }
}
