/*
 * Lists roles as id and name pairs for a drop-down, read without tracking and sorted by name in
 * the database. Without an organization id every role is returned. With one, roles of other
 * organizations are dropped: given roles with null, X and Y organizations, a request for X gets
 * the first two.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Lookups.Queries.GetRolesLookup;

public class GetRolesLookupQueryHandler : IRequestHandler<GetRolesLookupQuery, List<LookupDto>>
{
    private readonly IApplicationDbContext _context;

    public GetRolesLookupQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<List<LookupDto>> Handle(GetRolesLookupQuery request, CancellationToken cancellationToken)
    {
        var query = _context.Roles.AsNoTracking();

        // A practice sees the shared roles besides its own.
        if (request.OrganizationId.HasValue)
            query = query.Where(r => r.OrganizationId == null || r.OrganizationId == request.OrganizationId.Value);

        return await query
            .OrderBy(r => r.Name)
            .Select(r => new LookupDto(r.Id, r.Name))
            .ToListAsync(cancellationToken);
    }
}
