/*
 * Loads one rendering provider plan participation by id, read-only, with its provider, plan and
 * payer, and maps it into a detail DTO wrapped in a Result. A second query fills in the creator's
 * display name only when the stored creator value parses as a Guid, and a missing participation
 * gives NotFound.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.RenderingProviderPlanParticipations.Queries.GetRenderingProviderPlanParticipationDetail;

public class GetRenderingProviderPlanParticipationDetailQueryHandler
    : IRequestHandler<GetRenderingProviderPlanParticipationDetailQuery, Result<RenderingProviderPlanParticipationDetailDto>>
{
    private readonly IApplicationDbContext _context;

    public GetRenderingProviderPlanParticipationDetailQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result<RenderingProviderPlanParticipationDetailDto>> Handle(
        GetRenderingProviderPlanParticipationDetailQuery request, 
        CancellationToken cancellationToken)
    {
        // The entity is only read and copied into the DTO, so it is not tracked; the three
        // includes supply the payer, provider and plan names that the DTO needs.
        var participation = await _context.RenderingProviderPlanParticipations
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
        
        // A CreatedBy value that is blank or not a Guid skips the user lookup, so the creator name
        // stays null.
        if (!string.IsNullOrWhiteSpace(participation.CreatedBy) && Guid.TryParse(participation.CreatedBy, out Guid creatorId))
        {
            // Uses the user name, or the email when the user name is blank; if no user matches,
            // the result is null.
            createdByName = await _context.Users
                .Where(u => u.Id == creatorId)
                .Select(u => string.IsNullOrWhiteSpace(u.UserName) ? u.Email : u.UserName)
                .FirstOrDefaultAsync(cancellationToken);
        }

        var dto = new RenderingProviderPlanParticipationDetailDto(
            participation.Id,
            participation.EntityProviderId,
            participation.PlanId,
            participation.PayerId,
            participation.Payer.PayerName,
            participation.EntityProvider.ProviderName,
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
        };

        return Result.Success(dto);
    }
}
