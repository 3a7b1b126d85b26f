/*
 * Loads one plan participation by id, together with its entity, its plan with that plan's payer,
 * and its own payer, and returns NotFound when no row matches. A second lookup resolves the
 * creator's display name. The data is flattened into a detail DTO with display labels and audit
 * fields.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Ardalis.Result;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityPlanParticipations.Queries.GetEntityPlanParticipationDetail;

public class GetEntityPlanParticipationDetailQueryHandler : IRequestHandler<GetEntityPlanParticipationDetailQuery, Result<EntityPlanParticipationDetailDto>>
{
    private readonly IApplicationDbContext _context;

    public GetEntityPlanParticipationDetailQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<EntityPlanParticipationDetailDto>> Handle(GetEntityPlanParticipationDetailQuery request, CancellationToken cancellationToken)
    {
        // The query is untracked because the loaded entities are only read to build the DTO and
        // are never saved.
        var participation = await _context.EntityPlanParticipations
            .AsNoTracking()
            .Include(p => p.Entity)
            .Include(p => p.Plan)
                .ThenInclude(pl => pl!.Payer)
            .Include(p => p.Payer)
            .FirstOrDefaultAsync(p => p.Id == request.Id, cancellationToken);

        if (participation == null)
            return Result.NotFound();

        string? creatorName = null;
        // If CreatedBy is empty or is not a Guid, no user query runs and CreatedByName stays null.
        // It is also null when no user has that id. Otherwise the user's UserName is used, or the
        // Email if UserName is blank.
        if (!string.IsNullOrWhiteSpace(participation.CreatedBy) &&
            Guid.TryParse(participation.CreatedBy, out var creatorId))
        {
            creatorName = await _context.Users
                .Where(u => u.Id == creatorId)
                .Select(u => string.IsNullOrWhiteSpace(u.UserName) ? u.Email : u.UserName)
                .FirstOrDefaultAsync(cancellationToken);
        }

        // The entity label is Dba if set, else LegalName. The plan label adds the plan's payer, so
        // plan "Gold" with payer "Acme" gives "Gold (Acme)".
        var data = new EntityPlanParticipationDetailDto(
            participation.Id,
            participation.EntityId,
            participation.PlanId,
            participation.PayerId,
            participation.Payer.PayerName,
            participation.Entity?.Dba ?? participation.Entity?.LegalName,
            participation.Plan?.PlanName,
            participation.Plan?.Payer != null
                ? $"{participation.Plan.PlanName} ({participation.Plan.Payer.PayerName})"
                : participation.Plan?.PlanName,
            participation.ParticipationStatus,
            participation.EffectiveFrom,
            participation.EffectiveTo,
            participation.Source,
            participation.IsActive
        )
        {
            CreatedAt = participation.CreatedAt,
            UpdatedAt = participation.UpdatedAt,
            CreatedByName = creatorName
        };

        return Result.Success(data);
    }
}
