/*
 * Links an entity to a set of providers and returns how many links were newly created. The handler
 * checks the entity and every requested provider, leaves existing links alone and inserts the
 * missing ones. Each inserted link takes its organization ID from the entity. A repeated call with
 * the same input adds nothing and returns 0.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityProviders.Commands.LinkEntityProviders;

public class LinkEntityProvidersCommandHandler : IRequestHandler<LinkEntityProvidersCommand, Result<int>>
{
    private readonly IApplicationDbContext _context;

    public LinkEntityProvidersCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<int>> Handle(LinkEntityProvidersCommand request, CancellationToken cancellationToken)
    {
        // Repeated IDs collapse here, so a request of [A, A, B] becomes [A, B]. The count check
        // below then compares against 2 rather than 3.
        var providerIds = request.Providers
            .Select(p => p.EntityProviderId)
            .Distinct()
            .ToArray();

        // Only Id and OrganizationId are projected. OrganizationId is all that the new links need
        // from the entity.
        var entity = await _context.Entities
            .Where(e => e.Id == request.EntityId)
            .Select(e => new { e.Id, e.OrganizationId })
            .FirstOrDefaultAsync(cancellationToken);
        if (entity == null)
            return Result<int>.Invalid(new ValidationError("EntityId", "Entity not found."));

        var providerCount = await _context.EntityProviders
            .CountAsync(p => providerIds.Contains(p.Id), cancellationToken);
        // The counts match only when every distinct ID has a row. An empty provider list gives 0
        // == 0, passes, and ends with a result of 0.
        if (providerCount != providerIds.Length)
            return Result<int>.Invalid(new ValidationError("Providers", "One or more provider IDs were not found."));

        var existingLinks = await _context.EntityProviderLinks
            .Where(l => l.EntityId == request.EntityId && providerIds.Contains(l.EntityProviderId))
            .Select(l => l.EntityProviderId)
            .ToListAsync(cancellationToken);

        // With [A, B] requested and A already linked, this leaves [B], and the handler returns 1.
        var newProviderIds = providerIds.Except(existingLinks).ToArray();

        foreach (var entityProviderId in newProviderIds)
        {
            _context.EntityProviderLinks.Add(new EntityProviderLink
            {
                Id = Guid.NewGuid(),
                OrganizationId = entity.OrganizationId,
                EntityId = request.EntityId,
                EntityProviderId = entityProviderId
            });
        }

        // This runs even when nothing was added, so an all-existing request still reaches the
        // store and succeeds.
        await _context.SaveChangesAsync(cancellationToken);

        return Result<int>.Success(newProviderIds.Length);
    }
}
