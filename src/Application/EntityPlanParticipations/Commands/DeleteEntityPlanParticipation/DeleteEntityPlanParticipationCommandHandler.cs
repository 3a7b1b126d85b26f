/*
 * Deletes one participation by Id and maps each outcome to a Result. A missing row logs a warning
 * and returns NotFound. Otherwise the row is removed and saved, and a DbUpdateException from
 * saving is logged and returned as Conflict instead of being thrown. Any other exception
 * propagates to the caller.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace MeldaLix.Application.EntityPlanParticipations.Commands.DeleteEntityPlanParticipation;

public class DeleteEntityPlanParticipationCommandHandler : IRequestHandler<DeleteEntityPlanParticipationCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly ILogger<DeleteEntityPlanParticipationCommandHandler> _logger;

    public DeleteEntityPlanParticipationCommandHandler(
        IApplicationDbContext context,
        ILogger<DeleteEntityPlanParticipationCommandHandler> logger)
    {
        _context = context;
        _logger = logger;
    }

    public async Task<Result> Handle(
        DeleteEntityPlanParticipationCommand request,
        CancellationToken cancellationToken)
    {
        // FirstOrDefaultAsync yields null on no match instead of throwing, which lets the check
        // below return NotFound.
        var participation = await _context.EntityPlanParticipations
            .FirstOrDefaultAsync(p => p.Id == request.Id, cancellationToken);

        if (participation is null)
        {
            _logger.LogWarning(
                "DeleteEntityPlanParticipation: participation {ParticipationId} not found",
                request.Id);
            return Result.NotFound();
        }

        try
        {
            _context.EntityPlanParticipations.Remove(participation);
            // Remove only marks the entity, and the database delete happens here, so a constraint
            // violation from referencing rows surfaces at this call.
            await _context.SaveChangesAsync(cancellationToken);

            _logger.LogInformation(
                "DeleteEntityPlanParticipation succeeded. ParticipationId: {ParticipationId}",
                request.Id);

            return Result.Success();
        }
        catch (DbUpdateException ex)
        {
            _logger.LogError(ex,
                "DeleteEntityPlanParticipation failed at SaveChanges. ParticipationId: {ParticipationId}, InnerType: {InnerType}, InnerMessage: {InnerMessage}",
                request.Id, ex.InnerException?.GetType().FullName ?? "(none)", ex.InnerException?.Message ?? ex.Message);

            return Result.Conflict("Cannot delete entity participation — it is still referenced by related records.");
        }
    }
}
