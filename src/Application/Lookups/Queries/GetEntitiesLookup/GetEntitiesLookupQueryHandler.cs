/*
 * Returns id and legal-name pairs for entities, sorted by legal name, and optionally limited to
 * one organization. EF Core composes the query, which runs once at ToListAsync.
 */
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Lookups.Queries.GetEntitiesLookup;

public class GetEntitiesLookupQueryHandler : IRequestHandler<GetEntitiesLookupQuery, List<EntityLookupDto>>
{
    private readonly IApplicationDbContext _context;

    public GetEntitiesLookupQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<List<EntityLookupDto>> Handle(GetEntitiesLookupQuery request, CancellationToken cancellationToken)
    {
        // Tracking is off because results are only projected into DTOs.
        var query = _context.Entities.AsNoTracking();

        // A null OrganizationId applies no filter, so every entity is returned.
        if (request.OrganizationId.HasValue)
        {
            query = query.Where(e => e.OrganizationId == request.OrganizationId.Value);
        }

        return await query
            .OrderBy(e => e.LegalName)
            .Select(e => new EntityLookupDto(e.Id, e.LegalName))
            .ToListAsync(cancellationToken);
    }
}
