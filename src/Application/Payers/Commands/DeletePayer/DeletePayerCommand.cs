using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using FluentValidation;
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace MeldaLix.Application.Payers.Commands.DeletePayer;

public record DeletePayerCommand(Guid Id) : IRequest<Result>;

/// <summary>
/// Deletes a payer — but only if it is not referenced by anything downstream.
///
/// Every downstream reference is counted explicitly — plans directly under the payer,
/// group/rendering provider participations, and AR analysis sessions by matching payer
/// name — and, if any exist, Conflict is returned with a readable list of what's in the way
/// instead of a raw database error.
/// </summary>
public class DeletePayerCommandHandler : IRequestHandler<DeletePayerCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly ILogger<DeletePayerCommandHandler> _logger;

    public DeletePayerCommandHandler(IApplicationDbContext context, ILogger<DeletePayerCommandHandler> logger)
    {
        _context = context;
        _logger = logger;
    }

    public async Task<Result> Handle(DeletePayerCommand request, CancellationToken cancellationToken)
    {
        // Loaded up front so a missing id returns NotFound before any counting, and so the name
        // and organization are at hand for the AR check and the messages.
        var payer = await _context.Payers.FirstOrDefaultAsync(p => p.Id == request.Id, cancellationToken);

        if (payer is null)
        {
            _logger.LogWarning("DeletePayer: payer {PayerId} not found", request.Id);
            return Result.NotFound();
        }

        // Counts rather than existence checks, because the conflict message reports how many of
        // each kind block the delete.
        var planCount = await _context.Plans.CountAsync(p => p.PayerId == request.Id, cancellationToken);
        var groupParticipationCount = await _context.GroupProviderPlanParticipations.CountAsync(p => p.PayerId == request.Id, cancellationToken);
        var renderingParticipationCount = await _context.RenderingProviderPlanParticipations.CountAsync(p => p.PayerId == request.Id, cancellationToken);

        // AR analysis claim details refer to the payer by name within the organization,
        // not by id, so that usage is checked here before allowing the delete.
        var usedInSession = await _context.ArAnalysisClaimDetails.AnyAsync(
            d => d.OrganizationId == payer.OrganizationId && d.PayerName != null && d.PayerName == payer.PayerName,
            cancellationToken);

        // Reasons keep a fixed order: plans, group, rendering, AR. Two plans plus AR use gives "2
        // linked plan(s), one or more AR analysis sessions".
        var reasons = new List<string>();
        if (planCount > 0) reasons.Add($"{planCount} linked plan(s)");
        if (groupParticipationCount > 0) reasons.Add($"{groupParticipationCount} group provider participation(s)");
        if (renderingParticipationCount > 0) reasons.Add($"{renderingParticipationCount} rendering provider participation(s)");
        if (usedInSession) reasons.Add("one or more AR analysis sessions");

        if (reasons.Count > 0)
        {
            var message = $"Cannot delete payer '{payer.PayerName}' — it is referenced by {string.Join(", ", reasons)}. " +
                          $"Set the payer's status to Inactive instead to stop it being used for future billing.";

            _logger.LogError(
                "DeletePayer blocked. PayerId: {PayerId}, Plans: {Plans}, GroupParticipations: {Groups}, RenderingParticipations: {Rendering}, UsedInSession: {UsedInSession}",
                request.Id, planCount, groupParticipationCount, renderingParticipationCount, usedInSession);

            return Result.Conflict(message);
        }

        // The checks above and this delete are separate round trips, so a reference added in
        // between surfaces here as a DbUpdateException.
        try
        {
            _context.Payers.Remove(payer);
            await _context.SaveChangesAsync(cancellationToken);

            _logger.LogInformation("DeletePayer succeeded. PayerId: {PayerId}, Name: {Name}", request.Id, payer.PayerName);
            return Result.Success();
        }
        catch (DbUpdateException ex)
        {
            // Catches FK constraints on tables not explicitly checked above — still better than
            // surfacing a raw SQL error to the user.
            _logger.LogError(ex, "DeletePayer failed at SaveChanges. PayerId: {PayerId}, InnerType: {InnerType}, InnerMessage: {InnerMessage}",
                request.Id, ex.InnerException?.GetType().FullName ?? "(none)", ex.InnerException?.Message ?? ex.Message);

            // Which table blocked the delete is not known here, so the message stays general and
            // the detail goes only to the log.
            return Result.Conflict($"Cannot delete payer '{payer.PayerName}' — it is still referenced by related records.");
        }
    }
}
