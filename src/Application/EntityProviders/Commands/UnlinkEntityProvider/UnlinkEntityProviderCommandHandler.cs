/*
 * Deletes the single link between one entity and one provider. It returns NotFound when no such
 * pair is linked, and Success after the removal is saved.
 */
using MeldaLix.Application.Common.Interfaces;
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityProviders.Commands.UnlinkEntityProvider;

public class UnlinkEntityProviderCommandHandler : IRequestHandler<UnlinkEntityProviderCommand, Result>
{
    private readonly IApplicationDbContext _context;

    public UnlinkEntityProviderCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result> Handle(UnlinkEntityProviderCommand request, CancellationToken cancellationToken)
    {
        // The match is on the pair of IDs. Only the first matching link is fetched and removed.
        var link = await _context.EntityProviderLinks
            .FirstOrDefaultAsync(
                l => l.EntityId == request.EntityId && l.EntityProviderId == request.EntityProviderId,
                cancellationToken);

        if (link == null)
            return Result.NotFound();

        _context.EntityProviderLinks.Remove(link);
        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }
}
