/*
 * Updates an existing participation in place. It loads the record by Id and repeats the create
 * path's provider, plan and overlap checks against the new values. It then copies every field from
 * the command onto the loaded entity and saves. Any failed check returns before a field is
 * changed, so a rejected update leaves the stored record as it was. Id and CreatedBy are never
 * reassigned.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.RenderingProviderPlanParticipations.Commands.CreateRenderingProviderPlanParticipation;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.RenderingProviderPlanParticipations.Commands.UpdateRenderingProviderPlanParticipation;

public class UpdateRenderingProviderPlanParticipationCommandHandler : IRequestHandler<UpdateRenderingProviderPlanParticipationCommand, Result>
{
    private readonly IApplicationDbContext _context;

    public UpdateRenderingProviderPlanParticipationCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result> Handle(UpdateRenderingProviderPlanParticipationCommand request, CancellationToken cancellationToken)
    {
        // A missing record returns NotFound before any other lookup runs.
        var participation = await _context.RenderingProviderPlanParticipations
            .FirstOrDefaultAsync(p => p.Id == request.Id, cancellationToken);

        if (participation == null)
        {
            return Result.NotFound();
        }

        // Provider and plan are checked against the requested values, not the stored ones, so
        // moving a record to another provider or plan requires the target to exist.
        var providerExists = await _context.EntityProviders
            .AnyAsync(p => p.Id == request.EntityProviderId, cancellationToken);
        if (!providerExists)
        {
            return Result.NotFound();
        }

        if (request.PlanId.HasValue)
        {
            var planExists = await _context.Plans.AnyAsync(p => p.Id == request.PlanId.Value, cancellationToken);
            if (!planExists)
            {
                return Result.NotFound();
            }
        }

        // This is the same inclusive, open-ended overlap test used on create, but the record being
        // updated is excluded. Changing only its own dates therefore never conflicts with itself.
        // Another record for the same provider and plan that ends on day 20 still blocks a new
        // start on day 20.
        var duplicateExists = await _context.RenderingProviderPlanParticipations
            .AnyAsync(p => p.EntityProviderId == request.EntityProviderId
                           && p.PlanId == request.PlanId
                           && p.Id != request.Id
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

        // Every field is overwritten, nulls included, so the command must carry the full desired
        // state rather than only the changed values.
        participation.EntityProviderId = request.EntityProviderId;
        participation.PayerId = request.PayerId;
        participation.PlanId = request.PlanId;
        participation.ParticipationStatus = request.ParticipationStatus;
        participation.EffectiveFrom = request.EffectiveFrom;
        participation.EffectiveTo = request.EffectiveTo;
        participation.Source = request.Source;
        participation.IsActive = request.IsActive;

        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }
}
