/*
 * Creates a provider-plan participation record after checking that the referenced provider exists,
 * that the plan exists when one is given, and that no record for the same provider and plan has an
 * overlapping effective date range. A failed lookup returns NotFound and an overlap returns
 * Invalid, in both cases before anything is written. Only when every check passes is the new
 * entity added and saved, and its Id returned.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.RenderingProviderPlanParticipations.Commands.CreateRenderingProviderPlanParticipation;

public class CreateRenderingProviderPlanParticipationCommandHandler : IRequestHandler<CreateRenderingProviderPlanParticipationCommand, Result<Guid>>
{
    private readonly IApplicationDbContext _context;
    /// <summary>
    /// Supplies the Id written into CreatedBy on the new record.
    /// </summary>
    private readonly IUser _user;

    public CreateRenderingProviderPlanParticipationCommandHandler(IApplicationDbContext context, IUser user)
    {
        _context = context;
        _user = user;
    }

    public async Task<Result<Guid>> Handle(CreateRenderingProviderPlanParticipationCommand request, CancellationToken cancellationToken)
    {
        var providerExists = await _context.EntityProviders
            .AnyAsync(p => p.Id == request.EntityProviderId, cancellationToken);
        if (!providerExists)
        {
            return Result.NotFound();
        }

        // A null PlanId skips the plan lookup, so a participation without a plan is accepted.
        if (request.PlanId.HasValue)
        {
            var planExists = await _context.Plans.AnyAsync(p => p.Id == request.PlanId.Value, cancellationToken);
            if (!planExists)
            {
                return Result.NotFound();
            }
        }

        // Bounds are inclusive and a null bound means open-ended, so two ranges overlap when each
        // starts on or before the other ends. For example, an existing record from day 10 to day
        // 20 overlaps a request starting on day 20. It does not overlap one starting on day 21,
        // because 20 >= 21 is false.
        var duplicateExists = await _context.RenderingProviderPlanParticipations
            .AnyAsync(p => p.EntityProviderId == request.EntityProviderId
                           && p.PlanId == request.PlanId
                           && (p.EffectiveFrom == null || request.EffectiveTo == null || p.EffectiveFrom <= request.EffectiveTo)
                           && (p.EffectiveTo == null || request.EffectiveFrom == null || p.EffectiveTo >= request.EffectiveFrom), cancellationToken);
        if (duplicateExists)
        {
            return Result.Invalid(new List<ValidationError>
            {
                new ValidationError
                {
                    Identifier = nameof(request.EntityProviderId),
                    ErrorMessage = "A rendering participation with overlapping effective dates already exists for this provider and plan."
                }
            });
        }

        // The Id is assigned here, so it is known for the return value once the save completes.
        var participation = new RenderingProviderPlanParticipation
        {
            Id = Guid.NewGuid(),
            EntityProviderId = request.EntityProviderId,
            PayerId = request.PayerId,
            PlanId = request.PlanId,
            ParticipationStatus = request.ParticipationStatus,
            EffectiveFrom = request.EffectiveFrom,
            EffectiveTo = request.EffectiveTo,
            Source = request.Source,
            IsActive = request.IsActive,
            CreatedBy = _user.Id
        };

        _context.RenderingProviderPlanParticipations.Add(participation);

        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success(participation.Id);
    }
}
