/*
 * Handles the delete request by loading the participation with the given Id, removing it and
 * saving through the shared database context. A missing row yields NotFound. A DbUpdateException
 * during save is logged with its inner exception and returned as a Conflict result instead of
 * being thrown.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace MeldaLix.Application.GroupProviderPlanParticipations.Commands.DeleteGroupProviderPlanParticipation;

public class DeleteGroupProviderPlanParticipationCommandHandler
    : IRequestHandler<DeleteGroupProviderPlanParticipationCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly ILogger<DeleteGroupProviderPlanParticipationCommandHandler> _logger;

    public DeleteGroupProviderPlanParticipationCommandHandler(
        IApplicationDbContext context,
        ILogger<DeleteGroupProviderPlanParticipationCommandHandler> logger)
    {
        _context = context;
        _logger = logger;
    }

    public async Task<Result> Handle(DeleteGroupProviderPlanParticipationCommand request, CancellationToken cancellationToken)
    {
        // FirstOrDefaultAsync returns null when no row matches, and the next check turns that into
        // NotFound before any removal is tracked.
        var participation = await _context.GroupProviderPlanParticipations
            .FirstOrDefaultAsync(p => p.Id == request.Id, cancellationToken);

        if (participation is null)
        {
            _logger.LogWarning(
                "DeleteGroupProviderPlanParticipation: participation {ParticipationId} not found",
                request.Id);
            return Result.NotFound();
        }

        try
        {
            _context.GroupProviderPlanParticipations.Remove(participation);
            // Remove only marks the entity as deleted; the database delete, and any
            // DbUpdateException it raises, happens here.
            await _context.SaveChangesAsync(cancellationToken);

            _logger.LogInformation(
                "DeleteGroupProviderPlanParticipation succeeded. ParticipationId: {ParticipationId}",
                request.Id);
            return Result.Success();
        }
        catch (DbUpdateException ex)
        {
            // Logs the inner exception's type and message, falling back to the outer message,
            // because DbUpdateException wraps the underlying database error.
            _logger.LogError(
                ex,
                "DeleteGroupProviderPlanParticipation failed at SaveChanges. ParticipationId: {ParticipationId}, InnerType: {InnerType}, InnerMessage: {InnerMessage}",
                request.Id,
                ex.InnerException?.GetType().FullName ?? "(none)",
                ex.InnerException?.Message ?? ex.Message);
            return Result.Conflict("Cannot delete group provider participation — it is still referenced by related records.");
        }
    }
}
