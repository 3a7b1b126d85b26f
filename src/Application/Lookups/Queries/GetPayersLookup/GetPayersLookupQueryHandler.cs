/*
 * Returns payers as id, name, entity type and insurance subcategory for a lookup, read without
 * change tracking and sorted by payer name; an optional organization id narrows the set.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Lookups.Queries.GetPayersLookup;

public class GetPayersLookupQueryHandler : IRequestHandler<GetPayersLookupQuery, List<PayerLookupDto>>
{
    private readonly IApplicationDbContext _context;

    public GetPayersLookupQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<List<PayerLookupDto>> Handle(GetPayersLookupQuery request, CancellationToken cancellationToken)
    {
        var query = _context.Payers.AsNoTracking();

        // With no organization id, payers from all organizations are returned.
        if (request.OrganizationId.HasValue)
        {
            query = query.Where(p => p.OrganizationId == request.OrganizationId.Value);
        }

        // The filter is applied before ordering and projection, so only matching rows are sorted
        // and read.
        return await query
            .OrderBy(p => p.PayerName)
            .Select(p => new PayerLookupDto(p.Id, p.PayerName, p.EntityType, p.InsuranceSubCategory))
            .ToListAsync(cancellationToken);
    }
}
