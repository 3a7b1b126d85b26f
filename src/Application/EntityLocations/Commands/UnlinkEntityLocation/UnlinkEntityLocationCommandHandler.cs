/*
 * Removes the one link between a given entity and a given location, matched on both ids. The
 * entity and the location themselves are left in place. It returns NotFound when no such link
 * exists, and Success once the removal is saved.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityLocations.Commands.UnlinkEntityLocation;

public class UnlinkEntityLocationCommandHandler : IRequestHandler<UnlinkEntityLocationCommand, Result>
{
    private readonly IApplicationDbContext _context;

    public UnlinkEntityLocationCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result> Handle(UnlinkEntityLocationCommand request, CancellationToken cancellationToken)
    {
        // FirstOrDefault removes at most one matching link per call.
        var link = await _context.EntityLocationLinks
            .FirstOrDefaultAsync(
                l => l.EntityId == request.EntityId && l.EntityLocationId == request.EntityLocationId,
                cancellationToken);

        if (link == null)
        {
            return Result.NotFound();
        }

        _context.EntityLocationLinks.Remove(link);

        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }
}
