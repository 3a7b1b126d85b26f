/*
 * Answers a detail query for one group provider plan participation: it loads the row read-only
 * together with its provider, plan and payer, and returns a not-found result when no row has the
 * requested Id. Otherwise it maps the row into a detail DTO. A second query resolves the creator's
 * display name from the users table when CreatedBy holds a GUID.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.GroupProviderPlanParticipations.Queries.GetGroupProviderPlanParticipationDetail;

public class GetGroupProviderPlanParticipationDetailQueryHandler : IRequestHandler<GetGroupProviderPlanParticipationDetailQuery, Result<GroupProviderPlanParticipationDetailDto>>
{
    private readonly IApplicationDbContext _context;

    public GetGroupProviderPlanParticipationDetailQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<GroupProviderPlanParticipationDetailDto>> Handle(GetGroupProviderPlanParticipationDetailQuery request, CancellationToken cancellationToken)
    {
        var participation = await _context.GroupProviderPlanParticipations
            .AsNoTracking()
            .Include(p => p.EntityProvider)
            .Include(p => p.Plan)
            .Include(p => p.Payer)
            .FirstOrDefaultAsync(p => p.Id == request.Id, cancellationToken);

        if (participation == null)
        {
            return Result.NotFound();
        }

        string? createdByName = null;
        // The name is looked up only when CreatedBy parses as a GUID. Any other value, or a GUID
        // with no matching user, leaves the name null.
        if (!string.IsNullOrWhiteSpace(participation.CreatedBy)
            && Guid.TryParse(participation.CreatedBy, out var creatorId))
        {
            createdByName = await _context.Users
                .Where(u => u.Id == creatorId)
                .Select(u => string.IsNullOrWhiteSpace(u.UserName) ? u.Email : u.UserName)
                .FirstOrDefaultAsync(cancellationToken);
        }

        // Provider and plan names pass through as null when those navigations are absent. The
        // audit fields are set by initializer, not by the constructor.
        return Result.Success(new GroupProviderPlanParticipationDetailDto(
            participation.Id,
            participation.EntityProviderId,
            participation.PlanId,
            participation.PayerId,
            participation.Payer.PayerName,
            participation.EntityProvider?.ProviderName,
            participation.Plan?.PlanName,
            participation.ParticipationStatus,
            participation.EffectiveFrom,
            participation.EffectiveTo,
            participation.Source,
            participation.IsActive)
        {
            CreatedAt = participation.CreatedAt,
            UpdatedAt = participation.UpdatedAt,
            CreatedByName = createdByName
        });
    }
}
