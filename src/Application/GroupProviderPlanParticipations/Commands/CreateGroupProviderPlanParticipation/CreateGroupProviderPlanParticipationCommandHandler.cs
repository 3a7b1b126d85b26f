/*
 * Creates a group provider plan participation record after checking that any supplied provider and
 * plan ids exist and that no record for the same provider, payer and plan has an overlapping
 * effective date range. The checks run in order, and the first failure returns NotFound or Invalid
 * without writing anything. Only when all checks pass is a new entity built from the request,
 * added and saved, and its generated Guid returned. The validator checks enum values and date
 * order separately.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaLix.Application.GroupProviderPlanParticipations.Commands.CreateGroupProviderPlanParticipation;

public class CreateGroupProviderPlanParticipationCommandHandler
    : IRequestHandler<CreateGroupProviderPlanParticipationCommand, Result<Guid>>
{
    private readonly IApplicationDbContext _context;

    public CreateGroupProviderPlanParticipationCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<Guid>> Handle(CreateGroupProviderPlanParticipationCommand request, CancellationToken cancellationToken)
    {
        // Validate EntityProvider FK when supplied (non-mandatory relationship)
        if (request.EntityProviderId.HasValue)
        {
            var providerExists = await _context.EntityProviders
                .AnyAsync(p => p.Id == request.EntityProviderId.Value, cancellationToken);

            if (!providerExists)
            {
                // This NotFound carries no message and matches the one returned for a missing plan
                // below, so a caller cannot tell which id was unknown.
                return Result<Guid>.NotFound();
            }
        }

        // Validate Plan FK when supplied (non-mandatory relationship)
        if (request.PlanId.HasValue)
        {
            var planExists = await _context.Plans
                .AnyAsync(p => p.Id == request.PlanId.Value, cancellationToken);

            if (!planExists)
            {
                return Result<Guid>.NotFound();
            }
        }

        // Duplicate detection: same provider + payer + plan with overlapping effective dates
        var duplicateExists = await _context.GroupProviderPlanParticipations.AnyAsync(p =>
            p.EntityProviderId == request.EntityProviderId &&
            p.PayerId == request.PayerId &&
            p.PlanId == request.PlanId &&
            (
                p.EffectiveFrom == null || request.EffectiveTo == null ||
                p.EffectiveFrom <= request.EffectiveTo
            ) &&
            (
                p.EffectiveTo == null || request.EffectiveFrom == null ||
                p.EffectiveTo >= request.EffectiveFrom
            ), cancellationToken);

        // The query treats a null date as an open end, and both bounds are inclusive. For example,
        // an existing row from day 10 to day 20 blocks a request from day 15 with no end, and one
        // starting on day 20, but not one starting on day 21.
        if (duplicateExists)
        {
            return Result<Guid>.Invalid(new List<ValidationError>
            {
                new ValidationError
                {
                    // The error is keyed to PayerId. The check ignores IsActive, so an inactive
                    // matching row also blocks creation.
                    Identifier = nameof(request.PayerId),
                    ErrorMessage = "A group participation with overlapping effective dates already exists for this provider, payer, and plan."
                }
            });
        }

        var participation = new GroupProviderPlanParticipation
        {
            Id = Guid.NewGuid(),
            EntityProviderId = request.EntityProviderId,
            PayerId = request.PayerId,
            PlanId = request.PlanId,
            ParticipationStatus = request.ParticipationStatus,
            EffectiveFrom = request.EffectiveFrom,
            EffectiveTo = request.EffectiveTo,
            Source = request.Source,
            IsActive = request.IsActive
        };

        _context.GroupProviderPlanParticipations.Add(participation);
        // Nothing is persisted until this call. The Id was set in the initializer, so it can be
        // returned without reading the row back.
        await _context.SaveChangesAsync(cancellationToken);

        return Result<Guid>.Success(participation.Id);
    }
}
