/*
 * Links one entity to a set of existing locations and reports how many links it newly added.
 * Handle loads the entity's id and organization, checks that every requested location id matches a
 * stored location, then adds links only for locations not already linked, saving them together.
 * Each new link takes the entity's organization id.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityLocations.Commands.LinkEntityLocations;

public class LinkEntityLocationsCommandHandler : IRequestHandler<LinkEntityLocationsCommand, Result<int>>
{
    private readonly IApplicationDbContext _context;

    public LinkEntityLocationsCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<int>> Handle(LinkEntityLocationsCommand request, CancellationToken cancellationToken)
    {
        // Distinct keeps the count check and the returned total free of repeats.
        var locationIds = request.EntityLocationIds.Distinct().ToArray();

        // Only Id and OrganizationId are read, since the organization id is all the new links
        // need.
        var entity = await _context.Entities
            .Where(e => e.Id == request.EntityId)
            .Select(e => new { e.Id, e.OrganizationId })
            .FirstOrDefaultAsync(cancellationToken);
        if (entity == null)
            return Result<int>.Invalid(new ValidationError("EntityId", "Entity not found."));

        var locationCount = await _context.EntityLocations
            .CountAsync(l => locationIds.Contains(l.Id), cancellationToken);
        // Depends on the ids being distinct: {A, A, B} becomes {A, B}, and two matches give 2 ==
        // 2. An empty list passes with 0 == 0.
        if (locationCount != locationIds.Length)
            return Result<int>.Invalid(new ValidationError("EntityLocationIds", "One or more location IDs were not found."));

        var existingLinks = await _context.EntityLocationLinks
            .Where(l => l.EntityId == request.EntityId && locationIds.Contains(l.EntityLocationId))
            .Select(l => l.EntityLocationId)
            .ToListAsync(cancellationToken);

        // Already-linked locations are skipped.
        var newLocationIds = locationIds.Except(existingLinks).ToArray();

        foreach (var entityLocationId in newLocationIds)
        {
            _context.EntityLocationLinks.Add(new EntityLocationLink
            {
                Id = Guid.NewGuid(),
                OrganizationId = entity.OrganizationId,
                EntityId = request.EntityId,
                EntityLocationId = entityLocationId
            });
        }

        await _context.SaveChangesAsync(cancellationToken);

        // Counts only new links, so this is 0 when every location was already linked.
        return Result<int>.Success(newLocationIds.Length);
    }
}
