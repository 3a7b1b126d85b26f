using MeldaLix.Domain.Entities;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.RecoveryServiceFeeTiers.Queries.GetRecoveryServiceFeeTiers;

/// <summary>
/// Reads the signed-in organization's fee tiers ordered by SortOrder, falling back to the built-in
/// tiers when none are stored.
/// </summary>
public class GetRecoveryServiceFeeTiersQueryHandler
    : IRequestHandler<GetRecoveryServiceFeeTiersQuery, IReadOnlyList<RecoveryServiceFeeTierDto>>
{
    private readonly IApplicationDbContext _context;
    private readonly ICurrentUserContextService _currentUser;

    /// <summary>
    /// Built-in tiers cover contiguous month ranges; each upper bound equals the next lower bound,
    /// e.g. 12 closes the first tier and opens the second, and the last has no upper bound.
    /// </summary>
    public static readonly RecoveryServiceFeeTierDto[] Defaults =
    {
        new RecoveryServiceFeeTierDto(null, "<=1y", 0, 12, 20m, 0),
        new RecoveryServiceFeeTierDto(null, "1-2y", 12, 24, 30m, 1),
        new RecoveryServiceFeeTierDto(null, "2-3y", 24, 36, 40m, 2),
        new RecoveryServiceFeeTierDto(null, "3+y", 36, null, 50m, 3),
    };

    public GetRecoveryServiceFeeTiersQueryHandler(IApplicationDbContext context, ICurrentUserContextService currentUser)
    {
        _context = context;
        _currentUser = currentUser;
    }

    public async Task<IReadOnlyList<RecoveryServiceFeeTierDto>> Handle(
        GetRecoveryServiceFeeTiersQuery request,
        CancellationToken cancellationToken)
    {
        // When nothing is stored, the built-in default tiers are returned. Tiers are kept per
        // organization, as the replace command writes them.
        Guid? orgId = await _currentUser.GetParentAsync(cancellationToken);
        var stored = await _context.RecoveryServiceFeeTiers
            .AsNoTracking()
            .Where(t => t.OrganizationId == orgId)
            .OrderBy(t => t.SortOrder)
            .Select(t => new RecoveryServiceFeeTierDto(
                t.Id,
                t.Label,
                t.FromMonths,
                t.ToMonths,
                t.FeePct,
                t.SortOrder))
            .ToListAsync(cancellationToken);

        // An empty result means nothing is stored, so the shared defaults are returned instead.
        if (stored.Count <= 0)
        {
            return Defaults;
        }

        return stored;
    }
}
