/*
 * Deletes one rendering provider plan participation by id through a MediatR handler and turns each
 * outcome into an Ardalis Result. A missing id gives NotFound, a saved removal gives Success, and
 * a DbUpdateException during saving gives Conflict. Each outcome is logged.
 */
using Ardalis.GuardClauses;
using Ardalis.Result;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.RenderingProviderPlanParticipations.Commands.DeleteRenderingProviderPlanParticipation;

public record DeleteRenderingProviderPlanParticipationCommand(Guid Id) : IRequest<Result>;

public class DeleteRenderingProviderPlanParticipationCommandHandler : IRequestHandler<DeleteRenderingProviderPlanParticipationCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly ILogger<DeleteRenderingProviderPlanParticipationCommandHandler> _logger;
    public DeleteRenderingProviderPlanParticipationCommandHandler(IApplicationDbContext context, ILogger<DeleteRenderingProviderPlanParticipationCommandHandler> logger)
    {
        _context = context;
        _logger = logger;
    }

    public async Task<Result> Handle(DeleteRenderingProviderPlanParticipationCommand request, CancellationToken cancellationToken)
    {
        // FirstOrDefaultAsync returns null when no row has this id, which leads to the NotFound
        // branch below.
        var participation = await _context.RenderingProviderPlanParticipations
            .FirstOrDefaultAsync(p => p.Id == request.Id, cancellationToken);

        if (participation is null)
        {
            _logger.LogWarning("DeleteRenderingProviderPlanParticipation: participation {ParticipationId} not found", request.Id);
            return Result.NotFound();
        }

        // Only a DbUpdateException is caught here, and any other exception reaches the caller.
        try
        {
            // Remove only marks the tracked entity as deleted. Nothing is sent to the database
            // until SaveChangesAsync runs.
            _context.RenderingProviderPlanParticipations.Remove(participation);
            await _context.SaveChangesAsync(cancellationToken);

            _logger.LogInformation("DeleteRenderingProviderPlanParticipation succeeded. ParticipationId: {ParticipationId}", request.Id);

            return Result.Success();
        }
        catch (DbUpdateException ex)
        {
            // The inner exception carries the database error. When it is absent, "(none)" and the
            // outer message are logged instead.
            _logger.LogError(ex, "DeleteRenderingProviderPlanParticipation failed at SaveChanges. ParticipationId: {ParticipationId}, InnerType: {InnerType}, InnerMessage: {InnerMessage}",
                request.Id, ex.InnerException?.GetType().FullName ?? "(none)", ex.InnerException?.Message ?? ex.Message);

            // Every DbUpdateException is returned as this Conflict result rather than thrown.
            return Result.Conflict("Cannot delete rendering provider participation — it is still referenced by related records.");
        }
    }
}
