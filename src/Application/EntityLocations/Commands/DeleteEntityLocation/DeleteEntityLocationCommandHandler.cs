/*
 * Deletes one location by Id and turns the outcome into a Result. It loads the row, removes it and
 * saves. It returns NotFound when no row matches, Success after a save, and Conflict when the save
 * throws a DbUpdateException. Each outcome is logged.
 */
namespace MeldaLix.Application.EntityLocations.Commands.DeleteEntityLocation;

using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

public class DeleteEntityLocationCommandHandler : IRequestHandler<DeleteEntityLocationCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly ILogger<DeleteEntityLocationCommandHandler> _logger;

    public DeleteEntityLocationCommandHandler(
        IApplicationDbContext context,
        ILogger<DeleteEntityLocationCommandHandler> logger)
    {
        _context = context;
        _logger = logger;
    }

    public async Task<Result> Handle(DeleteEntityLocationCommand request, CancellationToken cancellationToken)
    {
        // FirstOrDefaultAsync yields null instead of throwing when no row matches, so the check
        // below turns an unknown Id into NotFound.
        var location = await _context.EntityLocations
            .FirstOrDefaultAsync(l => l.Id == request.Id, cancellationToken);

        if (location is null)
        {
            _logger.LogWarning("DeleteEntityLocation: location {LocationId} not found", request.Id);
            return Result.NotFound();
        }

        try
        {
            // Remove only marks the tracked entity as deleted; the database delete runs in
            // SaveChangesAsync, so both sit inside the try.
            _context.EntityLocations.Remove(location);
            await _context.SaveChangesAsync(cancellationToken);

            _logger.LogInformation(
                "DeleteEntityLocation succeeded. LocationId: {LocationId}, Name: {Name}",
                request.Id, location.LocationName);

            return Result.Success();
        }
        catch (DbUpdateException ex)
        {
            // The inner exception's type and message are logged because DbUpdateException wraps
            // the database error; "(none)" and the outer message are used when there is no inner
            // exception.
            _logger.LogError(
                ex,
                "DeleteEntityLocation failed at SaveChanges. LocationId: {LocationId}, InnerType: {InnerType}, InnerMessage: {InnerMessage}",
                request.Id,
                ex.InnerException?.GetType().FullName ?? "(none)",
                ex.InnerException?.Message ?? ex.Message);

            // Every DbUpdateException maps to Conflict, whatever its cause; any other exception
            // type propagates to the caller.
            return Result.Conflict(
                $"Cannot delete location '{location.LocationName}' — it is still referenced by related records.");
        }
    }
}
