/*
 * Handle creates a participation linking an entity to a payer and an optional plan, and returns
 * the new Id. It runs existence lookups first, then an overlap query, and adds the record only
 * after every check passes. A missing entity or plan yields NotFound, and an overlap yields
 * Invalid keyed to PayerId, so a rejected request never reaches SaveChangesAsync.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using Ardalis.Result;
using Microsoft.EntityFrameworkCore;
using MediatR;

namespace MeldaLix.Application.EntityPlanParticipations.Commands.CreateEntityPlanParticipation;

/// <summary>
/// Handler for <see cref="CreateEntityPlanParticipationCommand"/>.
///
/// Verifies that the entity and optional plan exist, checks for participations with the same
/// entity, payer and plan and overlapping effective dates, then persists a new
/// <see cref="EntityPlanParticipation"/> record.
/// </summary>
public class CreateEntityPlanParticipationCommandHandler
    : IRequestHandler<CreateEntityPlanParticipationCommand, Result<Guid>>
{
    /// <summary>
    /// Database context used for both the lookups and the insert. Nothing is written until the
    /// SaveChangesAsync call at the end of Handle.
    /// </summary>
    private readonly IApplicationDbContext _context;

    public CreateEntityPlanParticipationCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<Guid>> Handle(
        CreateEntityPlanParticipationCommand request,
        CancellationToken cancellationToken)
    {
        // The entity and plan lookups both return a bare NotFound, so a caller cannot tell which
        // of the two was missing.
        var entityExists = await _context.Entities
            .AnyAsync(e => e.Id == request.EntityId, cancellationToken);
        if (!entityExists)
            return Result.NotFound();

        // A null PlanId skips the plan lookup entirely, so a participation without a plan needs no
        // plan row.
        if (request.PlanId.HasValue)
        {
            var planExists = await _context.Plans
                .AnyAsync(p => p.Id == request.PlanId.Value, cancellationToken);
            if (!planExists)
                return Result.NotFound();
        }

        // Check for an overlapping duplicate (same entity + payer + plan, overlapping dates)
        bool isDuplicate = await _context.EntityPlanParticipations
            .AnyAsync(p =>
                p.EntityId == request.EntityId &&
                p.PayerId  == request.PayerId  &&
                p.PlanId   == request.PlanId   &&
                // overlap: one range starts before the other ends (null = open-ended)
                (p.EffectiveFrom == null || request.EffectiveTo == null || p.EffectiveFrom <= request.EffectiveTo) &&
                (p.EffectiveTo   == null || request.EffectiveFrom == null || p.EffectiveTo >= request.EffectiveFrom),
                cancellationToken);

        // The date conditions treat a null bound as unbounded and use inclusive comparisons, so
        // ranges that share a boundary day count as overlapping. For example, an existing range
        // from day 10 to day 20 and a request from day 15 with no end overlap. A request from day
        // 21 to day 30 does not, because 20 >= 21 is false.
        if (isDuplicate)
            return Result.Invalid(new List<ValidationError>
            {
                new() { Identifier = nameof(request.PayerId), ErrorMessage = "An entity participation with overlapping effective dates already exists for this entity, payer, and plan." }
            });

        // The Id is generated here rather than by the database, so it can be returned without
        // reading the row back. OrganizationId is taken from the request.
        var participation = new EntityPlanParticipation
        {
            Id                 = Guid.NewGuid(),
            OrganizationId     = request.OrganizationId,
            EntityId           = request.EntityId,
            PayerId            = request.PayerId,
            PlanId             = request.PlanId,
            ParticipationStatus = request.ParticipationStatus,
            EffectiveFrom      = request.EffectiveFrom,
            EffectiveTo        = request.EffectiveTo,
            Source             = request.Source,
            IsActive           = request.IsActive
        };

        _context.EntityPlanParticipations.Add(participation);
        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success(participation.Id);
    }
}
