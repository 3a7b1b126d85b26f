/*
 * Updates an existing group provider plan participation by overwriting all of its editable fields
 * with the request's values. It first loads the record by id, then checks that any supplied
 * provider and plan ids exist. It then rejects the change if another record for the same provider,
 * payer and plan has an overlapping effective range, using the same inclusive, null-as-open-ended
 * rule as creation. Any failure returns before a field is changed. No Update call is made, so the
 * write relies on change tracking of the loaded entity.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaLix.Application.GroupProviderPlanParticipations.Commands.UpdateGroupProviderPlanParticipation;

public class UpdateGroupProviderPlanParticipationCommandHandler
    : IRequestHandler<UpdateGroupProviderPlanParticipationCommand, Result>
{
    private readonly IApplicationDbContext _context;

    public UpdateGroupProviderPlanParticipationCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result> Handle(UpdateGroupProviderPlanParticipationCommand request, CancellationToken cancellationToken)
    {
        var participation = await _context.GroupProviderPlanParticipations
            .FirstOrDefaultAsync(p => p.Id == request.Id, cancellationToken);

        if (participation == null)
        {
            // A missing record returns NotFound before any reference check runs. The provider and
            // plan failures below return the same bare NotFound.
            return Result.NotFound();
        }

        // Validate EntityProvider FK when supplied (non-mandatory relationship)
        if (request.EntityProviderId.HasValue)
        {
            var providerExists = await _context.EntityProviders
                .AnyAsync(p => p.Id == request.EntityProviderId.Value, cancellationToken);

            if (!providerExists)
            {
                return Result.NotFound();
            }
        }

        // Validate Plan FK when supplied (non-mandatory relationship)
        if (request.PlanId.HasValue)
        {
            var planExists = await _context.Plans
                .AnyAsync(p => p.Id == request.PlanId.Value, cancellationToken);

            if (!planExists)
            {
                return Result.NotFound();
            }
        }

        // Duplicate / overlapping date-range detection (excluding the record being updated)
        var duplicateExists = await _context.GroupProviderPlanParticipations.AnyAsync(p =>
            p.EntityProviderId == request.EntityProviderId &&
            p.PayerId == request.PayerId &&
            p.PlanId == request.PlanId &&
            p.Id != request.Id &&
            (
                p.EffectiveFrom == null || request.EffectiveTo == null ||
                p.EffectiveFrom <= request.EffectiveTo
            ) &&
            (
                p.EffectiveTo == null || request.EffectiveFrom == null ||
                p.EffectiveTo >= request.EffectiveFrom
            ), cancellationToken);

        // Excluding the record's own Id lets an update keep or narrow its stored range. Without
        // it, narrowing days 10 to 20 down to 12 to 18 would always match the row itself. IsActive
        // is not part of the match, so inactive rows still conflict.
        if (duplicateExists)
        {
            return Result.Invalid(new List<ValidationError>
            {
                new ValidationError
                {
                    // The conflict is reported against PayerId, matching the create handler's
                    // error.
                    Identifier = nameof(request.PayerId),
                    ErrorMessage = "A group participation with overlapping effective dates already exists for this provider, payer, and plan."
                }
            });
        }

        // Every field is replaced as given, so a request without a provider or plan id clears that
        // link rather than leaving it unchanged.
        participation.EntityProviderId = request.EntityProviderId;
        participation.PayerId = request.PayerId;
        participation.PlanId = request.PlanId;
        participation.ParticipationStatus = request.ParticipationStatus;
        participation.EffectiveFrom = request.EffectiveFrom;
        participation.EffectiveTo = request.EffectiveTo;
        participation.Source = request.Source;
        participation.IsActive = request.IsActive;

        await _context.SaveChangesAsync(cancellationToken);

        // Success carries no value, since the caller already holds the id.
        return Result.Success();
    }
}
