/*
 * Counts fee schedules per category in one grouped query, then folds those counts in memory into
 * the four totals the DTO carries.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleCategoryCounts;

/// <summary>
/// Counts fee schedules per payer category: Medicare (its payment systems PFS, IPPS, OPPS and ASC
/// together), UCR, MVA and WC.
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
        // Grouping and counting run in the database, giving one row per category that has at least
        // one schedule. Categories with no schedules produce no row at all.
        var counts = await _context.FeeSchedules
            .AsNoTracking()
            .GroupBy(f => f.Category)
            .Select(g => new { Category = g.Key, Count = g.Count() })
            .ToListAsync(cancellationToken);

        // Four categories are summed into the Medicare total, so PFS 3 and OPPS 2 give 5. A
        // category with no row yields null from FirstOrDefault, which ?? turns into 0. Categories
        // not named here are left out of every total.
        return new FeeScheduleCategoryCountsDto(
            counts.Where(c => c.Category is FeeScheduleCategory.PFS or FeeScheduleCategory.IPPS or FeeScheduleCategory.OPPS or FeeScheduleCategory.ASC).Sum(c => c.Count),
            counts.FirstOrDefault(c => c.Category == FeeScheduleCategory.UCR)?.Count ?? 0,
            counts.FirstOrDefault(c => c.Category == FeeScheduleCategory.MVA)?.Count ?? 0,
            counts.FirstOrDefault(c => c.Category == FeeScheduleCategory.WC)?.Count ?? 0);
    }
}
