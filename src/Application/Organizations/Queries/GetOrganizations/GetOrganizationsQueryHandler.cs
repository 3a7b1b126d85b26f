using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Organizations.Queries.GetOrganizations;

/// <summary>
/// Returns organizations a page at a time, sorted by name, as read-only projections.
/// </summary>
public class GetOrganizationsQueryHandler
    : IRequestHandler<GetOrganizationsQuery, PaginatedList<OrganizationDto>>
{
    private readonly IApplicationDbContext _context;

    public GetOrganizationsQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<OrganizationDto>> Handle(
        GetOrganizationsQuery request,
        CancellationToken cancellationToken
    )
    {
        (int pageNumber, int pageSize) = PaginationDefaults.Normalize(
            request.PageNumber,
            request.PageSize
        );

        // Ordering by name, then id for equal names, before paging keeps page boundaries stable;
        // without it, rows could repeat or be skipped between pages. Page values are normalized first so out-of-range
        // input never reaches the query.
        return await PaginatedList<OrganizationDto>.CreateAsync(
            _context
                .Organizations.AsNoTracking()
                .OrderBy(o => o.Name)
                .ThenBy(o => o.Id)
                .Select(o => new OrganizationDto(o.Id, o.Name, o.IsActive)),
            pageNumber,
            pageSize,
            cancellationToken
        );
    }
}
