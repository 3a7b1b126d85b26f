/*
 * Reads every module without change tracking and returns each as its id, name and parent id for a
 * lookup list.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Lookups.Queries.GetModulesLookup;

public class GetModulesLookupQueryHandler : IRequestHandler<GetModulesLookupQuery, List<ModuleLookupDto>>
{
    private readonly IApplicationDbContext _context;

    public GetModulesLookupQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<List<ModuleLookupDto>> Handle(GetModulesLookupQuery request, CancellationToken cancellationToken)
    {
        return await _context.Modules
            .AsNoTracking()
            .OrderBy(m => m.ParentId == null ? Guid.Empty : m.ParentId.Value)
            .ThenBy(m => m.Name)
            .Select(m => new ModuleLookupDto(m.Id, m.Name, m.ParentId))
            .ToListAsync(cancellationToken);
    }
}
