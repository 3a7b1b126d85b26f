/*
 * Returns one page of roles sorted by name. When an organization is given, the results are
 * narrowed to roles with no organization plus that organization's own roles. Page number and size
 * are normalized first, and the entity page is fetched with them. A creator-name resolver is then
 * built from that page's CreatedBy values and used while mapping to RoleDto. The entity page's
 * total count is carried into the result.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using MeldaLix.Application.Common.Constants;
using MeldaLix.Application.Common.Helpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Roles.Queries.GetRoles;

public class GetRolesQueryHandler : IRequestHandler<GetRolesQuery, PaginatedList<RoleDto>>
{
    private readonly IApplicationDbContext _context;

    public GetRolesQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<PaginatedList<RoleDto>> Handle(GetRolesQuery request, CancellationToken cancellationToken)
    {
        var (page, take) = PaginationDefaults.Normalize(request.PageNumber, request.PageSize);

        var query = _context.Roles.AsNoTracking();

        if (request.OrganizationId.HasValue)
            query = query.Where(r => r.OrganizationId == null || r.OrganizationId == request.OrganizationId.Value);

        // Ordering before paging fixes which rows fall on each page, so consecutive pages follow
        // one name sequence.
        var entities = await PaginatedList<Role>.CreateAsync(
            query.OrderBy(r => r.Name), page, take, cancellationToken);

        var resolveName = await CreatedByNameResolver.BuildAsync(_context,
            entities.Items.Select(r => r.CreatedBy), cancellationToken);

        var items = entities.Items.Select(r => new RoleDto(r.Id, r.Name, r.Description)
        {
            CreatedAt = r.CreatedAt,
            UpdatedAt = r.UpdatedAt,
            CreatedByName = resolveName(r.CreatedBy)
        }).ToList();

        // The normalized page and take are reported back, not the raw request values.
        return new PaginatedList<RoleDto>(items, entities.TotalCount, page, take);
    }
}
