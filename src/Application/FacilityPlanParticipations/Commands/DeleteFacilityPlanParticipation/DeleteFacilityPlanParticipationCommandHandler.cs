/*
 * Deletes one facility plan participation by Id. It loads the row and returns NotFound when the
 * row is absent; otherwise it removes the row and saves, turning a database update failure into a
 * Conflict result. Each outcome is logged.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace MeldaLix.Application.FacilityPlanParticipations.Commands.DeleteFacilityPlanParticipation;

public class DeleteFacilityPlanParticipationCommandHandler : IRequestHandler<DeleteFacilityPlanParticipationCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly ILogger<DeleteFacilityPlanParticipationCommandHandler> _logger;

    public DeleteFacilityPlanParticipationCommandHandler(
        IApplicationDbContext context,
        ILogger<DeleteFacilityPlanParticipationCommandHandler> logger)
    {
        _context = context;
        _logger = logger;
    }

    public async Task<Result> Handle(DeleteFacilityPlanParticipationCommand request, CancellationToken cancellationToken)
    {
        // FirstOrDefaultAsync yields null rather than throwing when no row matches, and the check
        // below turns that into NotFound.
        var participation = await _context.FacilityPlanParticipations
            .FirstOrDefaultAsync(p => p.Id == request.Id, cancellationToken);
        if (participation is null)
        {
            _logger.LogWarning("DeleteFacilityPlanParticipation: participation {ParticipationId} not found", request.Id);
            return Result.NotFound();
        }

        // Remove only marks the tracked entity as deleted, so the database is touched at
        // SaveChangesAsync. Exceptions other than DbUpdateException are not caught here and pass
        // to the caller.
        try
        {
            _context.FacilityPlanParticipations.Remove(participation);
            await _context.SaveChangesAsync(cancellationToken);
            _logger.LogInformation(
                "DeleteFacilityPlanParticipation succeeded. ParticipationId: {ParticipationId}",
                request.Id);
            return Result.Success();
        }
        catch (DbUpdateException ex)
        {
            // When an inner exception exists, its type and message are logged; without one,
            // "(none)" is logged as the type and the outer message is used.
            _logger.LogError(
                ex,
                "DeleteFacilityPlanParticipation failed at SaveChanges. ParticipationId: {ParticipationId}, InnerType: {InnerType}, InnerMessage: {InnerMessage}",
                request.Id,
                ex.InnerException?.GetType().FullName ?? "(none)",
                ex.InnerException?.Message ?? ex.Message);
            // The caller receives this Conflict for any DbUpdateException raised by the save.
            return Result.Conflict(
                "Cannot delete facility participation — it is still referenced by related records.");
        }
    }
}
