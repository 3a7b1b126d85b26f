/*
 * Replaces the whole set of recovery service fee tiers for the current user's parent organization
 * with the tiers in the request. It resolves the organization, rejects an empty list, marks every
 * stored tier of that organization for removal, then adds the new tiers and saves both changes in
 * one SaveChangesAsync call.
 */
using MeldaLix.Domain.Entities;
using MeldaLix.Application.Common.Interfaces;
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.RecoveryServiceFeeTiers.Commands.ReplaceRecoveryServiceFeeTiers;

public class ReplaceRecoveryServiceFeeTiersCommandHandler
    : IRequestHandler<ReplaceRecoveryServiceFeeTiersCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly ICurrentUserContextService _currentUser;

    public ReplaceRecoveryServiceFeeTiersCommandHandler(
        IApplicationDbContext context,
        ICurrentUserContextService currentUser)
    {
        _context = context;
        _currentUser = currentUser;
    }

    public async Task<Result> Handle(
        ReplaceRecoveryServiceFeeTiersCommand request,
        CancellationToken cancellationToken)
    {
        // Tiers are scoped by parent organization id; without one, the request is refused before
        // any data is read.
        Guid? orgId = await _currentUser.GetParentAsync(cancellationToken);
        if (!orgId.HasValue)
        {
            return Result.Unauthorized();
        }

        // Rejecting an empty list keeps a replace from leaving the organization with no stored
        // tiers.
        if (request.Tiers.Count == 0)
        {
            return Result.Invalid(
                new ValidationError
                {
                    Identifier = "Tiers",
                    ErrorMessage = "At least one tier is required.",
                });
        }

        var existing = await _context.RecoveryServiceFeeTiers
            .Where(t => t.OrganizationId == orgId.Value)
            .ToListAsync(cancellationToken);

        // Removals are only tracked here and reach the database together with the inserts at the
        // final save.
        _context.RecoveryServiceFeeTiers.RemoveRange(existing);

        foreach (RecoveryServiceFeeTierInput tier in request.Tiers)
        {
            _context.RecoveryServiceFeeTiers.Add(new RecoveryServiceFeeTier
            {
                Id = Guid.NewGuid(),
                OrganizationId = orgId.Value,
                Label = tier.Label.Trim(),
                FromMonths = tier.FromMonths,
                ToMonths = tier.ToMonths,
                FeePct = tier.FeePct,
                SortOrder = tier.SortOrder,
            });
        }

        await _context.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
