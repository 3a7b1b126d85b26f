/*
 * Builds the drop-down data for the fee schedule screens. Two database reads collect the distinct
 * non-null states and the distinct years across all schedules, each sorted ascending. The enum
 * option lists come from the enum definitions without touching the database.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLookups;

/// <summary>
/// The enum options of the fee schedule screens, with the states and years the stored schedules
/// use.
/// </summary>
public class GetFeeScheduleLookupsQueryHandler : IRequestHandler<GetFeeScheduleLookupsQuery, FeeScheduleLookupsDto>
{
    private readonly IApplicationDbContext _context;

    public GetFeeScheduleLookupsQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<FeeScheduleLookupsDto> Handle(GetFeeScheduleLookupsQuery request, CancellationToken cancellationToken)
    {
        // Schedules with no state are skipped, so the list holds no null entry.
        var states = await _context.FeeSchedules
            .AsNoTracking()
            .Where(f => f.State != null)
            .Select(f => f.State!)
            .Distinct()
            .OrderBy(s => s)
            .ToListAsync(cancellationToken);

        // SelectMany flattens every schedule's Years list, so [2023, 2024] and [2024] give 2023,
        // 2024.
        var years = await _context.FeeSchedules
            .AsNoTracking()
            .SelectMany(f => f.Years)
            .Distinct()
            .OrderBy(y => y)
            .ToListAsync(cancellationToken);

        return new FeeScheduleLookupsDto(
            Items<FeeScheduleCategory>(),
            states,
            Items<FeeScheduleGeoType>(),
            Items<BillingType>(),
            years,
            Items<CalculationModel>());
    }

    /// <summary>
    /// Convert.ToInt32 turns each enum member into its numeric value, which is paired with the
    /// member's name.
    /// </summary>
    private static List<LookupItemDto> Items<TEnum>() where TEnum : struct, Enum =>
        Enum.GetValues<TEnum>().Select(e => new LookupItemDto(Convert.ToInt32(e), e.ToString())).ToList();
}
