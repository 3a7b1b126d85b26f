/*
 * Builds the plan dropdown data: optionally filters plans by payer and/or organization, sorts them
 * by plan name, and projects a small set of columns in one database query. The display text is
 * then composed in memory, and each row becomes a PlanLookupDto.
 */
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Lookups.Queries.GetPlansLookup;

public class GetPlansLookupQueryHandler : IRequestHandler<GetPlansLookupQuery, List<PlanLookupDto>>
{
    private readonly IApplicationDbContext _context;

    public GetPlansLookupQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<List<PlanLookupDto>> Handle(GetPlansLookupQuery request, CancellationToken cancellationToken)
    {
        // Read-only results need no change tracking; the optional filters below compose onto this
        // query and all run as one statement.
        var query = _context.Plans.AsNoTracking();

        // A null filter leaves that dimension unrestricted; when both filters are set, they
        // combine as AND.
        if (request.PayerId.HasValue)
        {
            query = query.Where(p => p.PayerId == request.PayerId.Value);
        }

        if (request.OrganizationId.HasValue)
        {
            query = query.Where(p => p.OrganizationId == request.OrganizationId.Value);
        }

        var plans = await query
            .OrderBy(p => p.PlanName)
            .Select(p => new
            {
                p.Id,
                p.PlanName,
                p.PayerId,
                PayerName = p.Payer != null ? p.Payer.PayerName : null,
                p.PlanCategory,
                p.PlanType,
                p.OonBenefits,
                p.NsaEligible,
                p.NsaCategory,
                p.Status
            })
            .ToListAsync(cancellationToken);

        return plans.Select(p =>
        {
            // Formatted after ToListAsync, so this interpolation runs in C# rather than being
            // translated to SQL.
            var displayName = $"{p.PlanName} - {p.PlanCategory} - {p.PlanType}";
            return new PlanLookupDto(p.Id, displayName, p.PayerId, p.PlanCategory);
        }).ToList();
    }
}
