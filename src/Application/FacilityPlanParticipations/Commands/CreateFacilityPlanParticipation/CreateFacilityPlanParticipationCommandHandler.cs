/*
 * Creates a facility plan participation row once three checks pass: the facility exists, the plan
 * exists when one is given, and no stored row for the same facility, payer and plan has an
 * overlapping effective range. Failed checks come back as NotFound or Invalid results rather than
 * exceptions, and nothing is written unless every check passes.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FacilityPlanParticipations.Commands.CreateFacilityPlanParticipation;

public class CreateFacilityPlanParticipationCommandHandler : IRequestHandler<CreateFacilityPlanParticipationCommand, Result<Guid>>
{
    private readonly IApplicationDbContext _context;

    public CreateFacilityPlanParticipationCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<Guid>> Handle(CreateFacilityPlanParticipationCommand request, CancellationToken cancellationToken)
    {
        // A missing facility and a missing plan both give the same bare NotFound, so a caller
        // cannot tell which reference failed.
        if (!await _context.Facilities.AnyAsync(f => f.Id == request.FacilityId, cancellationToken))
        {
            return Result.NotFound();
        }

        // PlanId is optional: a null plan skips this lookup but still takes part in the overlap
        // key below.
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
            && (p.EffectiveFrom == null || request.EffectiveTo == null
                || p.EffectiveFrom <= request.EffectiveTo)
            && (p.EffectiveTo == null || request.EffectiveFrom == null
                || p.EffectiveTo >= request.EffectiveFrom), cancellationToken);

        // Both bounds are inclusive. An existing row covering days 1 to 10 and a new row covering
        // days 10 to 20 give 10<=10 and 20>=1, so ranges that only touch on one day are rejected.
        if (overlapExists)
        {
            return Result.Invalid(new List<ValidationError>
            {
                new ValidationError
                {
                    // The error is reported against PayerId, not the date fields, even though the
                    // dates cause the conflict.
                    Identifier = nameof(CreateFacilityPlanParticipationCommand.PayerId),
                    ErrorMessage = "A facility participation with overlapping effective dates already exists for this facility, payer, and plan.",
                },
            });
        }

        // The Id is created here rather than by the database, so it can be returned without
        // reading the row back.
        var participation = new FacilityPlanParticipation
        {
            Id = Guid.NewGuid(),
            OrganizationId = request.OrganizationId,
            FacilityId = request.FacilityId,
            PayerId = request.PayerId,
            PlanId = request.PlanId,
            ParticipationStatus = request.ParticipationStatus,
            EffectiveFrom = request.EffectiveFrom,
            EffectiveTo = request.EffectiveTo,
            Source = request.Source,
            IsActive = request.IsActive,
        };

        _context.FacilityPlanParticipations.Add(participation);
        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success(participation.Id);
    }
}
