using MeldaLix.Application.Common.Interfaces;
using Ardalis.Result;
using Microsoft.EntityFrameworkCore;
using MediatR;

namespace MeldaLix.Application.EntityPlanParticipations.Commands.UpdateEntityPlanParticipation;

/// <summary>
/// Handler for <see cref="UpdateEntityPlanParticipationCommand"/>.
///
/// Looks up the existing record, verifies that the entity and plan still exist, checks for
/// participations with the same (EntityId, PayerId, PlanId) and overlapping effective dates —
/// excluding the current record — and then persists the updated participation details.
/// </summary>
public class UpdateEntityPlanParticipationCommandHandler
    : IRequestHandler<UpdateEntityPlanParticipationCommand, Result>
{
    private readonly IApplicationDbContext _context;

    public UpdateEntityPlanParticipationCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result> Handle(
        UpdateEntityPlanParticipationCommand request,
        CancellationToken cancellationToken)
    {
        // A missing participation, entity or plan all return the same NotFound, so callers cannot
        // tell which one was absent.
        var participation = await _context.EntityPlanParticipations
            .FirstOrDefaultAsync(p => p.Id == request.Id, cancellationToken);

        if (participation is null)
            return Result.NotFound();

        // Validate that the referenced entity and plan still exist
        var entityExists = await _context.Entities
            .AnyAsync(e => e.Id == request.EntityId, cancellationToken);
        if (!entityExists)
            return Result.NotFound();

        // The plan is only checked when PlanId is set, so a null plan skips the lookup. PayerId is
        // never checked for existence here.
        if (request.PlanId.HasValue)
        {
            var planExists = await _context.Plans
                .AnyAsync(p => p.Id == request.PlanId.Value, cancellationToken);
            if (!planExists)
                return Result.NotFound();
        }

        // Check for an overlapping duplicate, excluding the current record
        bool isDuplicate = await _context.EntityPlanParticipations
            .AnyAsync(p =>
                p.EntityId == request.EntityId &&
                p.PayerId  == request.PayerId  &&
                p.PlanId   == request.PlanId   &&
                p.Id       != request.Id       &&
                // overlap: one range starts before the other ends (null = open-ended)
                (p.EffectiveFrom == null || request.EffectiveTo == null || p.EffectiveFrom <= request.EffectiveTo) &&
                (p.EffectiveTo   == null || request.EffectiveFrom == null || p.EffectiveTo >= request.EffectiveFrom),
                cancellationToken);

        // The error is reported against PayerId even though the clash spans the entity, payer,
        // plan and dates.
        if (isDuplicate)
            return Result.Invalid(new List<ValidationError>
            {
                new() { Identifier = nameof(request.PayerId), ErrorMessage = "An entity participation with overlapping effective dates already exists for this entity, payer, and plan." }
            });

        // Every field is overwritten, so omitted nullable values such as PlanId or EffectiveTo
        // become null rather than being kept.
        participation.EntityId             = request.EntityId;
        participation.PayerId              = request.PayerId;
        participation.PlanId               = request.PlanId;
        participation.ParticipationStatus  = request.ParticipationStatus;
        participation.EffectiveFrom        = request.EffectiveFrom;
        participation.EffectiveTo          = request.EffectiveTo;
        participation.Source               = request.Source;
        participation.IsActive             = request.IsActive;

        // The overlap check and the save are separate round trips, so two concurrent requests can
        // both pass the check.
        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }
}
