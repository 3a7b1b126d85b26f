/*
 * Lists entity providers by provider name as id, name and entity-id triples. When an entity id is
 * given, the list is limited to providers linked to that entity through their EntityLinks.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Lookups.Queries.GetEntityProvidersLookup;

public class GetEntityProvidersLookupQueryHandler : IRequestHandler<GetEntityProvidersLookupQuery, List<EntityProviderLookupDto>>
{
    private readonly IApplicationDbContext _context;

    public GetEntityProvidersLookupQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<List<EntityProviderLookupDto>> Handle(GetEntityProvidersLookupQuery request, CancellationToken cancellationToken)
    {
        var query = _context.EntityProviders.AsNoTracking();

        if (request.EntityId.HasValue)
        {
            // A provider is kept if any of its links points at the requested entity, and it
            // appears once even when it has several links.
            query = query.Where(p => p.EntityLinks.Any(l => l.EntityId == request.EntityId.Value));
        }

        return await query
            .OrderBy(p => p.ProviderName)
            .Select(p => new EntityProviderLookupDto(
                p.Id,
                p.ProviderName,
                request.EntityId ?? p.EntityLinks.Select(l => l.EntityId).FirstOrDefault()))
            .ToListAsync(cancellationToken);
    }
}
