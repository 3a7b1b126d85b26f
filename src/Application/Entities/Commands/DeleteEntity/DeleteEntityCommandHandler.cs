using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace MeldaLix.Application.Entities.Commands.DeleteEntity;

/// <summary>
/// Performs the entity DELETE.
///
/// Rows in Facility, EntityProviderLink and EntityLocationLink that point at the entity block the
/// delete. We count these dependents up front and return 409 with a friendly message naming what is
/// blocking the delete.
/// </summary>
public class DeleteEntityCommandHandler : IRequestHandler<DeleteEntityCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly ILogger<DeleteEntityCommandHandler> _logger;

    public DeleteEntityCommandHandler(
        IApplicationDbContext context,
        ILogger<DeleteEntityCommandHandler> logger)
    {
        _context = context;
        _logger = logger;
    }

    public async Task<Result> Handle(DeleteEntityCommand request, CancellationToken cancellationToken)
    {
        // Loaded as a tracked instance so Remove below can delete it. A missing id returns
        // NotFound before any dependent counts run.
        var entity = await _context.Entities
            .FirstOrDefaultAsync(e => e.Id == request.Id, cancellationToken);

        if (entity == null)
        {
            _logger.LogWarning("DeleteEntity: entity {EntityId} not found", request.Id);
            return Result.NotFound();
        }

        // Pre-flight: count rows that would block deletion via RESTRICT FKs.
        var providerCount = await _context.EntityProviderLinks
            .CountAsync(l => l.EntityId == request.Id, cancellationToken);
        // Each count is a separate query, so a link added after counting still reaches SaveChanges
        // and is handled by the catch below.
        var locationCount = await _context.EntityLocationLinks
            .CountAsync(l => l.EntityId == request.Id, cancellationToken);
        var facilityCount = await _context.Facilities
            .CountAsync(f => f.EntityId == request.Id, cancellationToken);

        // Only nonzero counts are listed, in provider, location, facility order; e.g. 2 providers
        // and 1 facility give "2 rendering provider(s), 1 facility(ies)".
        var blockers = new List<string>();
        if (providerCount > 0) blockers.Add($"{providerCount} rendering provider(s)");
        if (locationCount > 0) blockers.Add($"{locationCount} location(s)");
        if (facilityCount > 0) blockers.Add($"{facilityCount} facility(ies)");

        if (blockers.Count > 0)
        {
            var msg = $"Cannot delete entity '{entity.LegalName}' — it is referenced by {string.Join(", ", blockers)}. Remove or reassign these records first.";
            _logger.LogError(
                "DeleteEntity blocked by FK references. EntityId: {EntityId}, Providers: {Providers}, Locations: {Locations}, Facilities: {Facilities}",
                request.Id, providerCount, locationCount, facilityCount);
            // Returns before Remove, so nothing is marked for deletion.
            return Result.Conflict(msg);
        }

        try
        {
            // Remove only marks the entity; the delete reaches the database at SaveChangesAsync,
            // which is where FK failures surface.
            _context.Entities.Remove(entity);
            await _context.SaveChangesAsync(cancellationToken);

            _logger.LogInformation("DeleteEntity succeeded. EntityId: {EntityId}, Name: {Name}", request.Id, entity.LegalName);
            return Result.Success();
        }
        catch (DbUpdateConcurrencyException)
        {
            // Another request deleted the entity between the read and the save.
            return Result.NotFound();
        }
        catch (DbUpdateException dbEx)
        {
            // Catches any FK we missed (e.g. a future link table) so EF Core doesn't emit a 500.
            // FK name + inner SQL message goes to server logs only — never to the user.
            _logger.LogError(
                dbEx,
                "DeleteEntity failed at SaveChanges. EntityId: {EntityId}, InnerType: {InnerType}, InnerMessage: {InnerMessage}",
                request.Id,
                dbEx.InnerException?.GetType().FullName ?? "(none)",
                dbEx.InnerException?.Message ?? dbEx.Message);
            // Same Conflict status as the pre-flight check, so callers handle both blocking paths
            // alike.
            return Result.Conflict($"Cannot delete entity '{entity.LegalName}' — it is still referenced by related records.");
        }
    }
}
