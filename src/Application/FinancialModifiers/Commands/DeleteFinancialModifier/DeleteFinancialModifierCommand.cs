/*
 * Handles the MediatR command that deletes one financial modifier by Id and reports the outcome as
 * an Ardalis Result instead of throwing. The handler first loads the entity, then removes it and
 * saves in a single SaveChanges call, logging each outcome. A missing row gives NotFound, a
 * successful save gives Success, and a DbUpdateException during save gives Conflict.
 */
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Application.FinancialModifiers.Commands.DeleteFinancialModifier;

public record DeleteFinancialModifierCommand(Guid Id) : IRequest<Result>;

public class DeleteFinancialModifierCommandHandler : IRequestHandler<DeleteFinancialModifierCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly ILogger<DeleteFinancialModifierCommandHandler> _logger;

    public DeleteFinancialModifierCommandHandler(IApplicationDbContext context, ILogger<DeleteFinancialModifierCommandHandler> logger)
    {
        _context = context;
        _logger = logger;
    }

    public async Task<Result> Handle(DeleteFinancialModifierCommand request, CancellationToken cancellationToken)
    {
        var entity = await _context.FinancialModifiers
            .FirstOrDefaultAsync(m => m.Id == request.Id, cancellationToken);

        // An unknown Id ends here with a warning and NotFound, before any change is tracked or
        // saved.
        if (entity == null)
        {
            _logger.LogWarning("DeleteFinancialModifier: modifier {ModifierId} not found", request.Id);
            return Result.NotFound();
        }

        try
        {
            _context.FinancialModifiers.Remove(entity);
            await _context.SaveChangesAsync(cancellationToken);
            _logger.LogInformation("DeleteFinancialModifier succeeded. ModifierId: {ModifierId}, Code: {Code}",
                request.Id, entity.ModifierCode);
            return Result.Success();
        }
        catch (DbUpdateException ex)
        {
            // The inner exception carries the database provider's detail; when it is absent, the
            // log shows "(none)" and the outer message.
            _logger.LogError(ex, "DeleteFinancialModifier failed at SaveChanges. ModifierId: {ModifierId}, InnerType: {InnerType}, InnerMessage: {InnerMessage}",
                request.Id, ex.InnerException?.GetType().FullName ?? "(none)", ex.InnerException?.Message ?? ex.Message);
            return Result.Conflict($"Cannot delete financial modifier '{entity.ModifierCode}' — it is still referenced by related records.");
        }
    }
}
