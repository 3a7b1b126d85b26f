/*
 * Updates an existing facility plan participation in place, using the same reference and overlap
 * checks as creation. The row is loaded by Id first, so an unknown Id ends the request before any
 * other lookup. Next come the facility check, the optional plan check, and an overlap check
 * against every other row with the same facility, payer and plan. The fields are copied onto the
 * loaded entity and saved only when all of these pass.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FacilityPlanParticipations.Commands.UpdateFacilityPlanParticipation;

public class UpdateFacilityPlanParticipationCommandHandler : IRequestHandler<UpdateFacilityPlanParticipationCommand, Result>
{
    private readonly IApplicationDbContext _context;

    public UpdateFacilityPlanParticipationCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result> Handle(UpdateFacilityPlanParticipationCommand request, CancellationToken cancellationToken)
    {
        var participation = await _context.FacilityPlanParticipations
            .FirstOrDefaultAsync(p => p.Id == request.Id, cancellationToken);

        if (participation == null)
        {
            // NotFound is returned here for a missing participation and again below for a missing
            // facility or plan, with no detail that tells them apart.
            return Result.NotFound();
        }

        if (!await _context.Facilities.AnyAsync(f => f.Id == request.FacilityId, cancellationToken))
        {
            return Result.NotFound();
        }

        if (request.PlanId.HasValue &&
            !await _context.Plans.AnyAsync(p => p.Id == request.PlanId.Value, cancellationToken))
        {
            return Result.NotFound();
        }

        // Reject any date range that intersects an existing row for the same
        // tuple. Intersection rule: newStart<=oldEnd && newEnd>=oldStart.
        // A null bound on either side is treated as an open bound on that end.
        var overlapExists = await _context.FacilityPlanParticipations.AnyAsync(p =>
            p.FacilityId == request.FacilityId
            && p.PayerId == request.PayerId
            && p.PlanId == request.PlanId
            && p.Id != request.Id
            && (p.EffectiveFrom == null || request.EffectiveTo == null
                || p.EffectiveFrom <= request.EffectiveTo)
            && (p.EffectiveTo == null || request.EffectiveFrom == null
                || p.EffectiveTo >= request.EffectiveFrom), cancellationToken);

        // The overlap query leaves out the row being updated. Without that, a row saved with
        // unchanged or shifted dates would always collide with its own stored range.
        if (overlapExists)
        {
            return Result.Invalid(new List<ValidationError>
            {
                new ValidationError
                {
                    Identifier = nameof(UpdateFacilityPlanParticipationCommand.PayerId),
                    ErrorMessage = "A facility participation with overlapping effective dates already exists for this facility, payer, and plan.",
                },
            });
        }

        // Id and OrganizationId keep their stored values. Every other field takes the request's
        // value, including nulls for the plan and the dates.
        participation.FacilityId = request.FacilityId;
        participation.PayerId = request.PayerId;
        participation.PlanId = request.PlanId;
        participation.ParticipationStatus = request.ParticipationStatus;
        participation.EffectiveFrom = request.EffectiveFrom;
        participation.EffectiveTo = request.EffectiveTo;
        participation.Source = request.Source;
        participation.IsActive = request.IsActive;

        // No Update call is made: the save relies on the context tracking the entity loaded above.
        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }
}
